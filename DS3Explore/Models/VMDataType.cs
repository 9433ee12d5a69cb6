/*
 * Names data kinds as enum values, with None as zero, the default.
 */
namespace DS3Explore.Models
{
    public enum VMDataType
    {
        None,
        DDS,
        TPF,
        FLVER,
        CHRBND,
        OBJBND,
        MAPBND,
        PARTSBND,
        Key_BND4
    }
}
