/*
 * Maps tag types to names for display: six types get fixed names with spaces or hyphens, and any
 * other value falls back to the enum's own name from ToString.
 */
namespace Quabera
{
    /// <summary>
    /// Display names of the transponder types
    /// </summary>
    public static class TagTypeExtensions
    {
        public static string GetDisplayString(this TagType tagType)
        {
            switch (tagType)
            {
                case TagType.Iso15693: return "ISO 15693";
                case TagType.ICode: return "I-Code";
                case TagType.Gen2: return "EPC Gen2";
                case TagType.Em4x05: return "EM4x05";
                case TagType.TemicE555x: return "Temic E555x";
                case TagType.Iso11784: return "ISO 11784";
                default: return tagType.ToString();
            }
        }
    }
}
