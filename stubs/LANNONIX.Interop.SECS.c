/*
 * Stand-in for the native LANNONIX.Interop.SECS.dll, which can't be had here. It holds only the
 * functions that LANNONIX_SECS.cs and Interop.GEM.cs call: the SECS-II item codec, the byte joins
 * and big-endian conversions that build HSMS frames, and the licence calls. The licence calls
 * always refuse. Built by gcc as libLANNONIX.Interop.SECS.so, the name Mono loads for the import.
 */
#include <string.h>

/* Bytes of one element of a SECS-II item type (the format byte with one length byte); 0 for an
 * unknown type. A list's length counts items, not bytes. */
static int ItemSize(int type)
{
    switch (type)
    {
    case 1: case 33: case 37: case 65: case 69: case 101: case 165: return 1;
    case 73: case 105: case 169: return 2;
    case 113: case 145: case 177: return 4;
    case 129: return 8;
    default: return 0;
    }
}

/* Number of length bytes past the first that a length needs. */
int HexCarry(long long len)
{
    int carry = 0;
    while (len > 0xFF)
    {
        len >>= 8;
        carry++;
    }
    return carry;
}

int GetDataItemType(const unsigned char *raw, int offset)
{
    if (raw == 0 || offset < 0 || (raw[offset] & 3) == 0)
        return 0;
    int type = (raw[offset] & 0xFC) | 1;
    return ItemSize(type) ? type : 0;
}

/* Writes one item (for a list, its header) at *ndx and moves *ndx past it. */
int DataItemOut(unsigned char *raw, int *ndx, int len, int type, const unsigned char *data)
{
    int size = ItemSize(type);
    if (raw == 0 || ndx == 0 || size == 0 || len < 0)
        return 0;
    long long count = type == 1 ? len : (long long)len * size;
    int lenBytes = HexCarry(count) + 1;
    if (lenBytes > 3)
        return 0;
    unsigned char *p = raw + *ndx;
    *p++ = (unsigned char)(type + lenBytes - 1);
    for (int i = lenBytes - 1; i >= 0; i--)
        *p++ = (unsigned char)(count >> (8 * i));
    if (type != 1 && count > 0)
    {
        if (data == 0)
            return 0;
        memcpy(p, data, (size_t)count);
        p += count;
    }
    *ndx = (int)(p - raw);
    return 1;
}

/* Skips `skip` items from offset, a list with all it holds counting as one. */
int DataItemInSkip(const unsigned char *raw, int length, int offset, int skip)
{
    while (skip-- > 0)
    {
        if (raw == 0 || offset < 0 || offset >= length)
            return length;
        int lenBytes = raw[offset] & 3;
        if (lenBytes == 0 || offset + 1 + lenBytes > length)
            return length;
        long long count = 0;
        for (int i = 1; i <= lenBytes; i++)
            count = (count << 8) | raw[offset + i];
        offset += 1 + lenBytes;
        if ((raw[offset - 1 - lenBytes] & 0xFC) == 0)
            offset = DataItemInSkip(raw, length, offset, (int)count);
        else if (count > length - offset)
            return length;
        else
            offset += (int)count;
    }
    return offset;
}

unsigned char *MyConcat2(unsigned char *result, int *resultLen, const unsigned char *data1, int len1,
                         const unsigned char *data2, int len2)
{
    memcpy(result, data1, (size_t)len1);
    memcpy(result + len1, data2, (size_t)len2);
    *resultLen = len1 + len2;
    return result;
}

unsigned char *MyConcat3(unsigned char *result, int *resultLen, const unsigned char *data1, int len1,
                         const unsigned char *data2, int len2, const unsigned char *data3, int len3)
{
    MyConcat2(result, resultLen, data1, len1, data2, len2);
    memcpy(result + *resultLen, data3, (size_t)len3);
    *resultLen += len3;
    return result;
}

/* Appends `addLen` bytes at *bufLen and moves *bufLen past them. */
unsigned char *CombineArray(unsigned char *buf, int *bufLen, const unsigned char *add, int addLen)
{
    memcpy(buf + *bufLen, add, (size_t)addLen);
    *bufLen += addLen;
    return buf;
}

unsigned char *UInt2FourBytes(unsigned char *result, unsigned int value)
{
    result[0] = (unsigned char)(value >> 24);
    result[1] = (unsigned char)(value >> 16);
    result[2] = (unsigned char)(value >> 8);
    result[3] = (unsigned char)value;
    return result;
}

unsigned char *Int2FourBytes(unsigned char *result, int value)
{
    return UInt2FourBytes(result, (unsigned int)value);
}

unsigned char *UShort2TwoBytes(unsigned char *result, unsigned short value)
{
    result[0] = (unsigned char)(value >> 8);
    result[1] = (unsigned char)value;
    return result;
}

unsigned char *Int2TwoBytes(unsigned char *result, int value)
{
    return UShort2TwoBytes(result, (unsigned short)value);
}

/* Licence: this stand-in has none to give, so every check refuses. */
int GetLicenceType(void) { return 0; }
int CheckSECS_Licence(void) { return 0; }
int CheckGEM_Licence(void) { return 0; }
void IsGetLicence(void) { }
