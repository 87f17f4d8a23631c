/*
 * SECS-II item data types. UNKNOWN_TYPE and LIST_TYPE (0 and 1) stand apart from the scalar codes,
 * which start at 33 and match EC_DATA_TYPE values.
 */
namespace LANNONIX
{
    public enum SECSII_DATA_TYPE
    {
        UNKNOWN_TYPE = 0,
        LIST_TYPE = 1,
        BINARY_TYPE = 33,
        BOOLEAN_TYPE = 37,
        ASCII_TYPE = 65,
        JIS_TYPE = 69,
        CHAR_2_TYPE = 73,
        INT_1_TYPE = 101,
        INT_2_TYPE = 105,
        INT_4_TYPE = 113,
        FT_8_TYPE = 129,
        FT_4_TYPE = 145,
        UINT_1_TYPE = 165,
        UINT_2_TYPE = 169,
        UINT_4_TYPE = 177
    }
}
