/*
 * Holds one pair of associated USB device references.
 */
namespace Quanevel.Common.Tool.ZensaNor
{
    public struct USBControllerDevice
    {
        public string Antecedent;
        public string Dependent;
    }
}
