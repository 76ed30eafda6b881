using CSWinDiag;
using Microsoft.Win32;
using Xunit;

namespace CSWinDiag.Tests
{
    public class SensorTagsTests
    {
        const string TagsKey = @"SYSTEM\MeldeTor\{a123c27e-7df1-4eaf-a2d0-1112802c7c79}\{00000000-0000-0000-0000-00000000000b}";
        const string TagsValue = "{f8e11898-7dc7-4025-abc3-b930753f2911}";

        [Fact]
        public void PolicyTagsDecodeOrReportMissingAndShortValues()
        {
            string tags = @"HKEY_LOCAL_MACHINE\" + TagsKey + @"\00:00:00:00";
            try
            {
                // Two 8-byte groups, each a 6-byte little-endian tag and 2 bytes that are skipped;
                // the tags come out last group first.
                Registry.SetValue(tags, TagsValue, new byte[] { 0x10, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0x2C, 0x01, 0, 0, 0, 0x01, 0, 0 }, RegistryValueKind.Binary);
                Assert.Equal("1099511628076\n16\n".Replace("\n", System.Environment.NewLine), new SensorTags().ListPolicyTags());

                Registry.SetValue(tags, TagsValue, new byte[] { 0x10, 0, 0, 0 }, RegistryValueKind.Binary);
                Assert.StartsWith("(EXCEPTION): ", new SensorTags().ListPolicyTags());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(TagsKey);
            }
            Assert.Equal("Error - Policy tags registry key doesn't exist" + System.Environment.NewLine, new SensorTags().ListPolicyTags());
        }
    }
}
