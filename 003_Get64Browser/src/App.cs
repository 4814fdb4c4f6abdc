/*
 * Downloads a zip package, unpacks it and installs its contents into an x64 folder beside the
 * executable, then shuts the application down. At startup the package URL comes from the first
 * command-line argument, or else from an update service reached by POSTing a version code to an
 * endpoint built from TeacherAssistant.exe's configuration, with the hard-coded OnlinePath as the
 * fallback. When the asynchronous download finishes, the zip is extracted to x64Temp and the
 * registry is checked for the Visual C++ 2019 x64 runtime. If the runtime is absent, it is
 * installed silently from the package, and the extracted files are copied to x64 only if the
 * runtime is present afterwards. Reading the configuration also sets the static
 * SmartCampusAPIHelper fields that HttpPost uses to sign requests, so GetHasNewVersionUrl has to
 * run before HttpPost is called.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Net;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Cryptography;

namespace Get64Browser
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Hooks Startup so that the download begins once Program.Main calls Run.
        /// </summary>
        public App()
        {
            Startup += App_Startup;
        }

        /// <summary>   
        /// 获取是否存在最新版本
        /// APIURL
        /// </summary>   
        private string GetHasNewVersionUrl()
        {
            // Any missing file or key makes a .Value access throw on null, and the catch turns
            // that into an empty string, which later makes the POST fail.
            try
            {
                // Reads the configuration of TeacherAssistant.exe in the same directory, not this
                // program's own configuration.
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TeacherAssistant.exe"));

                string appUrlTeacher = string.Empty;
                // Smart-campus mode is chosen only when IsSmartCampus exists and is exactly
                // "open". Any other value, or a missing key, takes the HTDomain branch.
                if ( (config.AppSettings.Settings["IsSmartCampus"] != null) && config.AppSettings.Settings["IsSmartCampus"].Value == "open")
                {
                        // In this branch the base URL and all three TY_ keys must exist. Empty
                        // values for stage, key or secret leave the helper's current values in
                        // place.
                        appUrlTeacher = config.AppSettings.Settings["AppUrlTeacherSmartCampus"].Value;
                        var callStage = config.AppSettings.Settings["TY_Stage"].Value;
                        if (!string.IsNullOrEmpty(callStage))
                         {
                            SmartCampusAPIHelper.CallStage = callStage;
                         }
                         var appKey = config.AppSettings.Settings["TY_AppKey"].Value;
                        if (!string.IsNullOrEmpty(appKey))
                        {
                            SmartCampusAPIHelper.AppKey =  appKey;
                        }

                        var appSecret = config.AppSettings.Settings["TY_AppSecret"].Value;
                        if (!string.IsNullOrEmpty(appSecret))
                        {
                            SmartCampusAPIHelper.AppSecret =  appSecret;
                        }
                        // Because this is set last, an exception from a missing key above leaves
                        // the flag at its previous value.
                        SmartCampusAPIHelper.IsSmartCampus = true;
                }
                else
                {
                    appUrlTeacher = config.AppSettings.Settings["HTDomain"].Value;
                     // With the flag cleared, SetHeaders adds no TY- headers.
                     SmartCampusAPIHelper.IsSmartCampus = false;
                }
                string componentControlUrl = config.AppSettings.Settings["SoftComponent"].Value;
                // The endpoint is plain concatenation, so one of the two settings must supply the
                // separator. For example, base "a" and component "/b" give "a/b".
                return appUrlTeacher + componentControlUrl;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Default package location, used when there is no argument and the update query yields
        /// nothing.
        /// </summary>
        private string OnlinePath = "https://files.example/online/client/package.zip";

        /// <summary>
        /// Asks the update service for the x64 package URL by POSTing {"versionCode":"3.0.0"} with
        /// a 30-second timeout. Any failure, including an empty endpoint URL or an unparsable
        /// reply, yields an empty string, so the caller keeps its default.
        /// </summary>
        private string GetOnlinePath()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject upgradeOld = new Newtonsoft.Json.Linq.JObject();
                upgradeOld.Add(new Newtonsoft.Json.Linq.JProperty("versionCode", "3.0.0"));
                var urlInfo = HttpPost(GetHasNewVersionUrl(),upgradeOld.ToString(),30000,"application/json;charset=utf-8",false);
                Newtonsoft.Json.Linq.JObject upgradeInfo = Newtonsoft.Json.Linq.JObject.Parse(urlInfo);
                // Only the literal result "000000" counts as success. The URL is then read from
                // data.x64, which is null when that property is absent, and the caller treats null
                // like empty.
                if (upgradeInfo["result"].ToString() == "000000")
                {
                    return upgradeInfo["data"].Value<string>("x64");
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Set in App_Startup and read again in downloader_Completed to extract and then delete the
        /// archive.
        /// </summary>
        private string zipPath = string.Empty;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // A command-line argument overrides both the default and the update service, which
                // is then never queried.
                if (e.Args.Count() > 0)
                {
                    OnlinePath = e.Args[0];
                }
                else
                {
                    string tmpOnlineUrl = GetOnlinePath();
                    if (!string.IsNullOrEmpty(tmpOnlineUrl))
                    {
                        OnlinePath = tmpOnlineUrl;
                    }
                }

                // The archive is written beside the executable, so that directory must be
                // writable.
                zipPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64.zip");
                WebClient downloader = new WebClient();
                downloader.DownloadFileCompleted += downloader_Completed;
                
                // RelativeOrAbsolute lets a non-absolute argument pass the Uri constructor. The
                // download runs asynchronously, so this method returns and the application stays
                // alive until downloader_Completed calls Shutdown.
                downloader.DownloadFileAsync(new Uri(OnlinePath, UriKind.RelativeOrAbsolute), zipPath);
            }
            catch (Exception)
            {
                // Any failure before the download starts, such as an unparsable URI, ends the
                // application without installing anything.
                App.Current.Shutdown();
                return;
            }
        }
        /// <summary>
        /// Runs whether the download succeeded or not. Success is judged only by whether UnZip can
        /// find and read the archive.
        /// </summary>
        private void downloader_Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                string tempDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64Temp");
                // If extraction fails, nothing is copied, but the cleanup below still runs.
                if (UnZip(zipPath, tempDir))
                {
                    // The package is expected to carry vcredist_x64.exe at its root, and it is run
                    // only when the registry shows no matching runtime.
                    bool has64 = IsVCRuntime2019x64Installed();
                    if (!has64)
                    {
                        string temp64Exe = System.IO.Path.Combine(tempDir, "vcredist_x64.exe");
                        // Waits for the installer to exit, and requests elevation if the process
                        // is not already an administrator, so that the registry recheck below sees
                        // the result.
                        ExecuteProcess(temp64Exe, "/quiet /norestart", true, true);
                        // If installation failed or elevation was declined, nothing is copied to
                        // x64.
                        bool has64Install = IsVCRuntime2019x64Installed();
                        if (has64Install)
                        {
                            string targetDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64");
                            if (!System.IO.Directory.Exists(targetDir))
                            {
                                System.IO.Directory.CreateDirectory(targetDir);
                            }
                            // Copies everything from x64Temp, including the installer, merging it
                            // into x64 and overwriting files with the same name.
                            CopyDirectory(tempDir, targetDir);
                        }
                    }
                    else
                    {
                        string targetDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64");
                        if (!System.IO.Directory.Exists(targetDir))
                        {
                            System.IO.Directory.CreateDirectory(targetDir);
                        }
                        CopyDirectory(tempDir, targetDir);
                    }
                }

                // Recursive delete removes x64Temp even when it is not empty. If the folder does
                // not exist (as when the archive was missing), this throws, the zip is not
                // deleted, and the catch still shuts down.
                System.IO.Directory.Delete(tempDir, true);

                System.IO.File.Delete(zipPath);
                // Every path through this handler, success or exception, ends the run started in
                // Program.Main.
                App.Current.Shutdown();
            }
            catch (Exception)
            {
                App.Current.Shutdown();
             }
        }
        /// <summary>
        /// Recursively copies the tree under srcPath into destPath, which must already exist. Paths
        /// are joined with a backslash, so Windows separators are assumed. Any error propagates to
        /// the caller.
        /// </summary>
        public void CopyDirectory(string srcPath, string destPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //获取目录下（不包含子目录）的文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)     //判断是否文件夹
                    {
                        if (!Directory.Exists(destPath + @"\" + i.Name))
                        {
                            Directory.CreateDirectory(destPath + @"\" + i.Name);   //目标目录下不存在此文件夹即创建子文件夹
                        }
                        CopyDirectory(i.FullName, destPath + @"\" + i.Name);    //递归调用复制子文件夹
                    }
                    else
                    {
                        File.Copy(i.FullName, destPath + @"\" + i.Name, true);      //不是文件夹即复制文件，true表示可以覆盖同名文件
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>   
        /// 运行指定文件   
        /// </summary>   
        /// <param name="filename">文件名</param>      
        /// <param name="bWait">是否等待程序执行完退出</param>   
        /// <param name="runAsAdmin">是否以管理员身份运行</param>   
        private void ExecuteProcess(string filename, String arg, bool bWait, bool runAsAdmin)
        {
            // All errors, including a declined elevation prompt, are swallowed, so callers learn
            // the outcome only through other checks such as the registry recheck.
            try
            {
                // Elevation is requested only when runAsAdmin is set and the current user is not
                // already in the Administrators role.
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);
                using (var process = new Process())
                {
                    process.StartInfo.FileName = filename;
                    process.StartInfo.Arguments = arg;
                    // The runas verb takes effect only through the shell, which is why
                    // UseShellExecute is true.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = true;
                    if (runAsAdmin && !hasAdministrativeRight)
                    {
                        //管理员方式运行  
                        process.StartInfo.Verb = "runas";
                    }
                    process.Start();
                    if (bWait)
                    {
                        // Blocks the calling thread, here the download-completion handler, until
                        // the child process exits.
                        process.WaitForExit();
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Scans every entry under the HKLM Uninstall key and reports true if any DisplayName,
        /// lower-cased, contains "microsoft visual c++", "2019" and "x64". For example, "Microsoft
        /// Visual C++ 2019 X64 Minimum Runtime" matches. The scan does not stop at the first match.
        /// </summary>
        private bool IsVCRuntime2019x64Installed()
        {
            bool installed = false;
            string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))
            {
                foreach (string subkey_name in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                    {
                        try
                        {
                            object displayName = subkey.GetValue("DisplayName");
                            if (displayName != null)
                            {
                                var name = displayName.ToString().ToLower();
                                if (name.Contains("microsoft visual c++")&&name.Contains("2019")&&name.Contains("x64"))
                                {
                                    installed = true; 
                                }
                            }

                           }
                        catch (Exception)
                        {
                            // A subkey whose value cannot be read is skipped rather than ending
                            // the scan.
                            continue;
                        }

                    }
                }
            }
            return installed;
        }
        /// <summary>  
        /// 解压文件  
        /// </summary>  
        /// <param name="FileToUnZip">待解压的文件</param>  
        /// <param name="ZipedFolder">指定解压目标目录</param>  
        /// <param name="isNormal">是否以标准Zip压缩解压</param>  
        /// <returns></returns>  
        public  bool UnZip(string FileToUnZip, string ZipedFolder, string Password = null, bool isNormal = false)
        {

            // Returns false when the archive is missing or any exception occurs. Files may already
            // be partly written when false is returned. The output folder is created if needed.
            try
            {
                if (!File.Exists(FileToUnZip))
                {
                    return false;
                }
                if (!Directory.Exists(ZipedFolder))
                {
                    Directory.CreateDirectory(ZipedFolder);
                }

                // The resolved root gets a trailing separator so that the prefix check below
                // cannot accept a sibling folder. For example, root C:\x64Temp\ rejects
                // C:\x64Temp2\a.dll, which a bare C:\x64Temp prefix would accept.
                string rootFolder = Path.GetFullPath(ZipedFolder);
                if (!rootFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !rootFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    rootFolder += Path.DirectorySeparatorChar;
                }

                ZipEntry entry = null;
                using (FileStream fs = new FileStream(FileToUnZip, FileMode.Open))
                using (ZipInputStream zipStream = new ZipInputStream(fs))
                {
                    if (!string.IsNullOrEmpty(Password))
                        zipStream.Password = Password;

                    while ((entry = zipStream.GetNextEntry()) != null)
                    {
                        if (entry.Name != string.Empty)
                        {

                            string filePath = Path.GetFullPath(Path.Combine(ZipedFolder, entry.Name));
                            // Entries whose names resolve outside the target folder, such as names
                            // containing ..\, are skipped without error.
                            if (!filePath.StartsWith(rootFolder, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            // With isNormal, only the parent folder is created, and every entry is
                            // opened as a file once trailing separators are trimmed. Callers here
                            // use the default of false.
                            if (isNormal)
                            {

                                filePath = filePath.TrimEnd('/').TrimEnd('\\');

                                DirectoryInfo pd = Directory.GetParent(filePath);

                                if (!pd.Exists)
                                {
                                    pd.Create();
                                }

                            }
                            else
                            {
                                // Directory entries end in a separator. They are created here and
                                // have no data to copy.
                                if (filePath.EndsWith("/") || filePath.EndsWith("\\"))
                                {
                                    Directory.CreateDirectory(filePath);
                                    continue;
                                }
                                // A zip may list files in subfolders without separate folder entries.
                                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                            }

                            // FileMode.Create truncates any existing file with the same name.
                            using (FileStream streamWriter = new FileStream(filePath, FileMode.Create))
                            {
                                int readLen = 2048;
                                byte[] data = new byte[readLen];

                                // Copies the current entry in 2048-byte chunks. Read returns 0 at
                                // the end of each entry rather than at the end of the archive, so
                                // the loop ends once per entry.
                                while (true)
                                {
                                    readLen = zipStream.Read(data, 0, data.Length);

                                    if (readLen > 0)
                                    {
                                        streamWriter.Write(data, 0, readLen);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }


                entry = null;
                // Forces full collections and pending finalizers before returning; the catch does
                // the same on failure.
                GC.Collect();
                GC.Collect(1);
                GC.Collect(2);
                GC.WaitForPendingFinalizers();
                return true;
            }
            catch (Exception)
            {
                GC.Collect();
                GC.Collect(1);
                GC.Collect(2);
                GC.WaitForPendingFinalizers();
                return false;
            }

        }

        /// <summary>
        /// Accepts a server certificate only when validation reported no policy errors, so the
        /// default chain and name checks still decide.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>   
        /// HTTP：POST   
        /// </summary>   
        /// <param name="url">请求地址</param> 
        /// <param name="postStr">JSON 参数字符串</param>   
        /// <param name="timeout">连接超时设置</param> 
        /// <param name="contentType">请求内容格式类型</param> 
        public static string HttpPost(string url, string postStr, int timeout, string contentType, bool addpoststr, string functionPoint = "")
        {
            // Returns the whole UTF-8 response body. Any exception is rethrown after the catch, so
            // callers such as GetOnlinePath must handle failures.
            string resulthtml = string.Empty;
            // 设置协议及证书验证
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The protocol list and this callback are set on the process-wide ServicePointManager,
            // so they apply to every later request in the process.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
            request.Method = "POST";
            // Adds the signed TY- headers only when GetHasNewVersionUrl has switched smart-campus
            // mode on.
            SmartCampusAPIHelper.SetHeaders(request, "POST");
            request.ContentType = contentType;
            request.Proxy = null;
            request.KeepAlive = false;
            string strExceptionCode = "";
            // Uses the UTF-8 byte count, not the character count, to match the bytes written
            // below. For example, three Chinese characters are 9 bytes.
            request.ContentLength = Encoding.UTF8.GetByteCount(postStr);
            // A timeout of 0 or less keeps the framework defaults.
            if (timeout > 0)
            {
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.ServicePoint.ConnectionLeaseTimeout = timeout;
                request.ServicePoint.MaxIdleTime = timeout;
            }
            try
            {
                using (System.IO.Stream stream = request.GetRequestStream())
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(postStr);
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("UTF-8")))
                        {

                            resulthtml = reader.ReadToEnd();
                            reader.Close();
                        }
                        stream.Close();
                    }
                    response.Close();
                }

            }
            catch (Exception ex)
            {
                if (resulthtml != "")
                {
                    string oldreturnMessage = "";
                    Newtonsoft.Json.Linq.JObject jobject = Newtonsoft.Json.Linq.JObject.Parse(resulthtml);
                    oldreturnMessage = jobject["result"].ToString();
                    if (oldreturnMessage != null)
                    {
                        strExceptionCode = oldreturnMessage;

                    }
                    else
                    {
                        oldreturnMessage = jobject["retCode"].ToString();
                        if (oldreturnMessage != null)
                        {
                            strExceptionCode = oldreturnMessage;

                        }
                    }

                }
                else if (!string.IsNullOrEmpty(strExceptionCode))
                {
                    strExceptionCode = ex.Message.Substring(ex.Message.IndexOf("(") + 1, ex.Message.IndexOf(")") - ex.Message.IndexOf("(") - 1);
                }
                else
                {
                    strExceptionCode = "";
                }
                throw ex;
            }
            finally
            {
                //关闭连接和流
                request.Abort();
            }
            // Reached only when both the request and the read succeed.
            return resulthtml;
        }

    }
}
