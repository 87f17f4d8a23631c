/*
 * Data types for equipment constants. Each value equals the same-named SECSII_DATA_TYPE member, so
 * an integer cast between the two enums lands on the matching type.
 */
namespace LANNONIX
{
    public enum EC_DATA_TYPE
    {
        EC_BINARY_TYPE = 33,
        EC_BOOLEAN_TYPE = 37,
        EC_ASCII_TYPE = 65,
        EC_INT_1_TYPE = 101,
        EC_INT_2_TYPE = 105,
        EC_INT_4_TYPE = 113,
        EC_FT_8_TYPE = 129,
        EC_FT_4_TYPE = 145,
        EC_UINT_1_TYPE = 165,
        EC_UINT_2_TYPE = 169,
        EC_UINT_4_TYPE = 177
    }
}
