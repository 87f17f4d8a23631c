/*
 * Checks the SECS-II item codec of lannonix_SECS without any connection. Bodies are built item by
 * item with DataItemOut, then read back in the same order with DataItemIn, whose returned offset
 * feeds the next read. Out and In assert success, so a failing step fails the test where it
 * happens.
 */
using System.Linq;
using LANNONIX;
using Xunit;

namespace LANNONIX.Tests
{
    public class SecsItemTests
    {
        private readonly lannonix_SECS secs = new lannonix_SECS();

        /// <summary>
        /// DataItemOut appends to body and returns 1 on success. For a list, len is the number of
        /// items that follow and the value is null.
        /// </summary>
        private void Out(ref object body, int len, SECSII_DATA_TYPE type, object value)
        {
            Assert.Equal(1, secs.DataItemOut(ref body, len, type, ref value));
        }

        private object In(object body, ref int offset, SECSII_DATA_TYPE type, out int len)
        {
            object value = null;
            len = 0;
            // A list's item count comes back in len. Other items return their values as arrays, or
            // as a string for ASCII.
            offset = secs.DataItemIn(ref body, offset, type, ref len, ref value);
            Assert.NotEqual(0, offset);
            return value;
        }

        [Fact]
        public void BodyWithEveryItemTypeRoundTrips()
        {
            object body = null;
            // The outer list has 12 items: the one-item inner list counts as one, followed by the
            // 11 typed items.
            Out(ref body, 12, SECSII_DATA_TYPE.LIST_TYPE, null);
            Out(ref body, 1, SECSII_DATA_TYPE.LIST_TYPE, null);
            Out(ref body, 1, SECSII_DATA_TYPE.UINT_1_TYPE, new uint[] { 7 });
            Out(ref body, 5, SECSII_DATA_TYPE.ASCII_TYPE, "PPID1");
            Out(ref body, 2, SECSII_DATA_TYPE.BINARY_TYPE, new byte[] { 0x00, 0xFF });
            Out(ref body, 2, SECSII_DATA_TYPE.BOOLEAN_TYPE, new uint[] { 1, 0 });
            Out(ref body, 2, SECSII_DATA_TYPE.INT_1_TYPE, new int[] { -128, 127 });
            Out(ref body, 2, SECSII_DATA_TYPE.INT_2_TYPE, new int[] { -32768, 1234 });
            Out(ref body, 2, SECSII_DATA_TYPE.INT_4_TYPE, new int[] { int.MinValue, 70000 });
            Out(ref body, 2, SECSII_DATA_TYPE.UINT_1_TYPE, new uint[] { 0, 255 });
            Out(ref body, 2, SECSII_DATA_TYPE.UINT_2_TYPE, new uint[] { 65535, 2 });
            Out(ref body, 2, SECSII_DATA_TYPE.UINT_4_TYPE, new uint[] { uint.MaxValue, 3 });
            Out(ref body, 2, SECSII_DATA_TYPE.FT_4_TYPE, new float[] { 1.5f, -2.25f });
            Out(ref body, 2, SECSII_DATA_TYPE.FT_8_TYPE, new double[] { 3.125, -1e300 });

            int at = 0, len;
            In(body, ref at, SECSII_DATA_TYPE.LIST_TYPE, out len);
            Assert.Equal(12, len);
            In(body, ref at, SECSII_DATA_TYPE.LIST_TYPE, out len);
            Assert.Equal(1, len);
            Assert.Equal(new uint[] { 7 }, In(body, ref at, SECSII_DATA_TYPE.UINT_1_TYPE, out len));
            Assert.Equal("PPID1", In(body, ref at, SECSII_DATA_TYPE.ASCII_TYPE, out len));
            // Binary written from a byte array is read back as a uint array.
            Assert.Equal(new uint[] { 0, 255 }, In(body, ref at, SECSII_DATA_TYPE.BINARY_TYPE, out len));
            Assert.Equal(new uint[] { 1, 0 }, In(body, ref at, SECSII_DATA_TYPE.BOOLEAN_TYPE, out len));
            Assert.Equal(new int[] { -128, 127 }, In(body, ref at, SECSII_DATA_TYPE.INT_1_TYPE, out len));
            Assert.Equal(new int[] { -32768, 1234 }, In(body, ref at, SECSII_DATA_TYPE.INT_2_TYPE, out len));
            Assert.Equal(new int[] { int.MinValue, 70000 }, In(body, ref at, SECSII_DATA_TYPE.INT_4_TYPE, out len));
            Assert.Equal(new uint[] { 0, 255 }, In(body, ref at, SECSII_DATA_TYPE.UINT_1_TYPE, out len));
            Assert.Equal(new uint[] { 65535, 2 }, In(body, ref at, SECSII_DATA_TYPE.UINT_2_TYPE, out len));
            Assert.Equal(new uint[] { uint.MaxValue, 3 }, In(body, ref at, SECSII_DATA_TYPE.UINT_4_TYPE, out len));
            Assert.Equal(new float[] { 1.5f, -2.25f }, In(body, ref at, SECSII_DATA_TYPE.FT_4_TYPE, out len));
            Assert.Equal(new double[] { 3.125, -1e300 }, In(body, ref at, SECSII_DATA_TYPE.FT_8_TYPE, out len));
            // Reading ends exactly at the body's end, so every item was consumed.
            Assert.Equal(((byte[])body).Length, at);
        }

        [Fact]
        public void ItemsLongerThan255BytesRoundTrip()
        {
            string text = new string('x', 300);
            // 256 U4 values are 1024 bytes of data.
            uint[] numbers = Enumerable.Range(0, 256).Select(i => (uint)i * 1000).ToArray();
            object body = null;
            Out(ref body, 2, SECSII_DATA_TYPE.LIST_TYPE, null);
            Out(ref body, text.Length, SECSII_DATA_TYPE.ASCII_TYPE, text);
            Out(ref body, numbers.Length, SECSII_DATA_TYPE.UINT_4_TYPE, numbers);

            // The list header is 2 bytes and the ASCII header 3, because 300 needs two length
            // bytes. Then come 300 text bytes, a U4 header of 3 for 1024 data bytes, and the data.
            Assert.Equal(2 + 3 + 300 + 3 + 1024, ((byte[])body).Length);
            int at = 0, len;
            In(body, ref at, SECSII_DATA_TYPE.LIST_TYPE, out len);
            Assert.Equal(text, In(body, ref at, SECSII_DATA_TYPE.ASCII_TYPE, out len));
            Assert.Equal(numbers, In(body, ref at, SECSII_DATA_TYPE.UINT_4_TYPE, out len));
            // For U4, len gives the count of values (256), not of bytes.
            Assert.Equal(256, len);
        }

        [Fact]
        public void WrongTypeEndAndSkipAreReported()
        {
            object body = null;
            Out(ref body, 2, SECSII_DATA_TYPE.LIST_TYPE, null);
            Out(ref body, 2, SECSII_DATA_TYPE.LIST_TYPE, null);
            Out(ref body, 3, SECSII_DATA_TYPE.ASCII_TYPE, "abc");
            Out(ref body, 1, SECSII_DATA_TYPE.UINT_4_TYPE, new uint[] { 9 });
            Out(ref body, 1, SECSII_DATA_TYPE.UINT_1_TYPE, new uint[] { 5 });
            // The body is 18 bytes: outer list 2, inner list 2, ASCII 5, U4 6 and U1 3.
            int length = ((byte[])body).Length;

            int len = 0;
            object value = null;
            // Asking for ASCII where a list stands gives offset 0.
            Assert.Equal(0, secs.DataItemIn(ref body, 0, SECSII_DATA_TYPE.ASCII_TYPE, ref len, ref value));
            // At the body's end the type is UNKNOWN_TYPE.
            Assert.Equal(SECSII_DATA_TYPE.UNKNOWN_TYPE, secs.GetDataItemType(ref body, length));
            // Skipping one item from offset 2 passes the inner list with both children, 2+5+6 = 13
            // bytes. It lands at 15 = 18−3, where the U1 item begins.
            int after = secs.DataItemInSkip(ref body, 2, 1);
            Assert.Equal(length - 3, after);
            Assert.Equal(SECSII_DATA_TYPE.UINT_1_TYPE, secs.GetDataItemType(ref body, after));
        }
    }
}
