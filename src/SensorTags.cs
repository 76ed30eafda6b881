using System;
using System.Globalization;
using Microsoft.Win32;

namespace CSWinDiag
{
    /// <summary>
    /// Reads the binary policy tags value from the sensor's registry area and turns it into one
    /// decimal number per line.
    /// </summary>
    class SensorTags
    {
        public string ListPolicyTags()
        {
            try
            {
                string ProductionPolicyTags = String.Empty;
                string PolicyTagsRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\MeldeTor\{a123c27e-7df1-4eaf-a2d0-1112802c7c79}\{00000000-0000-0000-0000-00000000000b}\00:00:00:00";
                string RegName = "{f8e11898-7dc7-4025-abc3-b930753f2911}";
                // Registry.GetValue returns null when the key or the value is missing; that case
                // falls to the else branch. A value that exists but is not binary makes the cast
                // throw, and the catch reports it.
                byte[] RegValue = (byte[])Registry.GetValue(PolicyTagsRegPath, RegName, null);

                if (RegValue != null)
                {
                    // BitConverter.ToString gives three characters per byte ("AA-") with no dash
                    // after the last byte. So n bytes give 3n−1 characters, and each 8-byte group
                    // takes 24 characters.
                    string Before = BitConverter.ToString(RegValue);
                    string halfWayrtn = String.Empty;
                    // Every 24 characters, this keeps the first 17 characters, which is the first
                    // 6 bytes of each 8-byte group. Example: 16 bytes give 47 characters; i = 0
                    // and i = 24 keep two 17-character pieces, for 12 bytes in all. If the last
                    // group has fewer than 6 bytes, Substring throws and the catch returns the
                    // message.
                    for (int i = 0; i < Before.Length; i += 24)
                    {
                        halfWayrtn = halfWayrtn + Before.Substring(i, 17);
                    }
                    string keptHex = halfWayrtn.Replace("-", "");
                    string reversedHex = String.Empty;
                    // This walks the dash-free hex string backwards two characters (one byte) at a
                    // time. That reverses the byte order of the whole value, so the 6-byte
                    // little-endian groups become big-endian, and the groups also come out in
                    // reverse order.
                    for (int i = keptHex.Length; i >= 2; i -= 2)
                    {
                        reversedHex = reversedHex + keptHex.Substring((i - 2), 2);
                    }
                    string tagPieces = String.Empty;
                    // The string is cut back into 12-hex-character pieces, which is 6 bytes per
                    // tag. Its length is always a multiple of 12 here, because each kept group
                    // added 6 bytes.
                    for (int i = 0; i < reversedHex.Length; i += 12)
                    {
                        tagPieces = tagPieces + reversedHex.Substring(i, 12) + " ";
                    }

                    foreach (string s in tagPieces.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (string.IsNullOrEmpty(s))
                        {
                            ProductionPolicyTags = ProductionPolicyTags + "Policy Tags registry key doesn't exist" + Environment.NewLine;
                        }
                        else
                        {
                            // Each 12-digit hex piece is parsed as a long. It fits, because 48
                            // bits is well below the range of a long. Example: the piece
                            // "000000000010" becomes 16.
                            long c = long.Parse(s.Trim(), NumberStyles.HexNumber);
                            ProductionPolicyTags = ProductionPolicyTags + c.ToString() + Environment.NewLine;
                        }
                    }
                    ProductionPolicyTags = ProductionPolicyTags ?? "";
                }
                else
                {
                    // A missing value is reported as text in the result instead of as an
                    // exception. The caller can then write it straight into the report.
                    ProductionPolicyTags = ProductionPolicyTags + "Error - Policy tags registry key doesn't exist" + Environment.NewLine;
                }

                return ProductionPolicyTags;
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }
    }
}
