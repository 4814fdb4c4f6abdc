using System;
using System.Net;
using Get64Browser;
using Xunit;

public class SmartCampusAPIHelperTests : IDisposable
{
    /// <summary>
    /// The initializers run before the constructor body, so they capture the helper's static
    /// settings before the constructor overwrites them; Dispose then puts those captured values
    /// back.
    /// </summary>
    private readonly bool isSmartCampus = SmartCampusAPIHelper.IsSmartCampus;
    private readonly string appKey = SmartCampusAPIHelper.AppKey, appSecret = SmartCampusAPIHelper.AppSecret, callStage = SmartCampusAPIHelper.CallStage;

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with this same key, secret
    /// and stage, and the expected signature below depends on them.
    /// </summary>
    public SmartCampusAPIHelperTests()
    {
        SmartCampusAPIHelper.AppKey = "app-7";
        SmartCampusAPIHelper.AppSecret = "a2V5LTEyMw==";
        SmartCampusAPIHelper.CallStage = "2";
    }

    public void Dispose()
    {
        SmartCampusAPIHelper.IsSmartCampus = isSmartCampus;
        SmartCampusAPIHelper.AppKey = appKey;
        SmartCampusAPIHelper.AppSecret = appSecret;
        SmartCampusAPIHelper.CallStage = callStage;
    }

    [Fact]
    public void GetSignatureSignsKeyMethodStageAndTimestamp()
    {
        // The expected string is fixed for these credentials, method "post" and this timestamp, so
        // any change to how the signature is built fails this test.
        Assert.Equal("M67/fMRoa04lZmVGqdlnfoaQKOJkPa9RBDtz5XAxpRA=", SmartCampusAPIHelper.GetSignature("post", "1700000000000"));
    }

    [Fact]
    public void SetHeadersSignsOnlyInSmartCampusMode()
    {
#pragma warning disable SYSLIB0014
        var signed = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/");
        var plain = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/");
#pragma warning restore SYSLIB0014
        SmartCampusAPIHelper.IsSmartCampus = true;
        SmartCampusAPIHelper.SetHeaders(signed, "POST");
        SmartCampusAPIHelper.IsSmartCampus = false;
        SmartCampusAPIHelper.SetHeaders(plain, "POST");

        Assert.Equal("2", signed.Headers["TY-Stage"]);
        Assert.Equal("app-7", signed.Headers["TY-AppKey"]);
        // The timestamp is taken when SetHeaders runs and can't be known ahead, so the expected
        // signature is recomputed from the TY-Timestamp header the request actually got.
        Assert.Equal(SmartCampusAPIHelper.GetSignature("POST", signed.Headers["TY-Timestamp"]), signed.Headers["TY-Signature"]);
        // With IsSmartCampus off, the request must carry none of the TY- headers at all.
        Assert.DoesNotContain(plain.Headers.AllKeys, key => key.StartsWith("TY-"));
    }
}
