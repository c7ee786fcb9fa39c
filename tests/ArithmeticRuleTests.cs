/*
 * Checks the edge rules of the integer, float and pointer values by calling their static
 * operations and conversions directly, each assert naming one result or exception. Add, Subtract
 * and Multiply take a checked flag, which turns wrap-around into OverflowException, then an
 * unsigned flag, which reads the operands' bits as unsigned. Divide, Remainder, ShiftRight and
 * Compare take only the unsigned flag. Compare returns flags: 1 for less, 2 for greater, 16 for
 * equal.
 */
using System;
using System.Reflection;
using Xunit;

public partial class Arithmetic
{
    /// <summary>
    /// The rules, branches and error paths that integer, floating-point and pointer arithmetic and
    /// the conversions rest on.
    /// </summary>
    public class ArithmeticRuleTests
    {
        /// <summary>
        /// Its one member has only the top bit set, so it is in uint range but above int.MaxValue.
        /// </summary>
        public enum Wide : uint
        {
            High = 0x80000000,
        }

        [Fact]
        public void CheckedOverflowThrowsWhereUncheckedWraps()
        {
            Assert.Throws<OverflowException>(() => IntValue.Add(new IntValue(int.MaxValue), new IntValue(1), true, false));
            // Read unsigned, -1 is 4294967295, so adding 1 passes uint.MaxValue.
            Assert.Throws<OverflowException>(() => IntValue.Add(new IntValue(-1), new IntValue(1), true, true));
            Assert.Throws<OverflowException>(() => IntValue.Subtract(new IntValue(3), new IntValue(5), true, true));
            // Unchecked, 3 - 5 keeps the wrapped bits, shown as the int -2.
            Assert.Equal(-2, IntValue.Subtract(new IntValue(3), new IntValue(5), false, true).GetValue());
            Assert.Throws<OverflowException>(() => IntValue.Multiply(new IntValue(65536), new IntValue(65536), true, false));
            // 65536 * 65536 is 2^32; unchecked, only its low 32 bits remain, and they are all
            // zero.
            Assert.Equal(0, IntValue.Multiply(new IntValue(65536), new IntValue(65536), false, true).GetValue());
            Assert.Throws<OverflowException>(() => Int64Value.Add(new Int64Value(long.MaxValue), new Int64Value(1), true, false));
            Assert.Equal(0L, Int64Value.Add(new Int64Value(-1), new Int64Value(1), false, true).GetValue());
            Assert.Throws<OverflowException>(() => Int64Value.Subtract(new Int64Value(0), new Int64Value(1), true, true));
            Assert.Equal(-1L, Int64Value.Subtract(new Int64Value(0), new Int64Value(1), false, true).GetValue());
            Assert.Throws<OverflowException>(() => Int64Value.Multiply(new Int64Value(long.MaxValue), new Int64Value(2), true, false));
            Assert.Equal(-2L, Int64Value.Multiply(new Int64Value(-1), new Int64Value(2), false, true).GetValue());
        }

        [Fact]
        public void DivisionByZeroAndMinValueByMinusOneThrow()
        {
            Assert.Throws<DivideByZeroException>(() => IntValue.Divide(new IntValue(1), new IntValue(0), false));
            // -2147483648 / -1 would be 2147483648, one past int.MaxValue, so it throws rather
            // than wrapping.
            Assert.Throws<OverflowException>(() => IntValue.Divide(new IntValue(int.MinValue), new IntValue(-1), false));
            Assert.Equal(-1, IntValue.Divide(new IntValue(-2), new IntValue(2), false).GetValue());
            Assert.Equal(int.MaxValue, IntValue.Divide(new IntValue(-2), new IntValue(2), true).GetValue());
            Assert.Throws<DivideByZeroException>(() => Int64Value.Divide(new Int64Value(1), new Int64Value(0), true));
            Assert.Equal(long.MaxValue, Int64Value.Divide(new Int64Value(-2), new Int64Value(2), true).GetValue());
            Assert.Throws<OverflowException>(() => Int64Value.Divide(new Int64Value(long.MinValue), new Int64Value(-1), false));
            // Signed division truncates toward zero: -7 / 2 is -3.5, giving -3; the remainder then
            // takes the dividend's sign, -1.
            Assert.Equal(-3L, Int64Value.Divide(new Int64Value(-7), new Int64Value(2), false).GetValue());
            Assert.Equal(-1L, Int64Value.Remainder(new Int64Value(-7), new Int64Value(2), false).GetValue());
            // Unsigned, -1 reads as 18446744073709551615, whose remainder by 10 is 5.
            Assert.Equal(5L, Int64Value.Remainder(new Int64Value(-1), new Int64Value(10), true).GetValue());
            Assert.Throws<DivideByZeroException>(() => Int64Value.Remainder(new Int64Value(1), new Int64Value(0), false));
        }

        [Fact]
        public void ShiftCountsAreMaskedToFiveAndSixBits()
        {
            // 33 masked to five bits is 1, and the signed shift keeps the sign: -8 >> 1 is -4.
            Assert.Equal(-4, IntValue.ShiftRight(new IntValue(-8), new IntValue(33), false).GetValue());
            Assert.Equal(0x7FFFFFFC, IntValue.ShiftRight(new IntValue(-8), new IntValue(33), true).GetValue());
            // 65 masked to six bits is 1, so 1 << 1 is 2; the count is an IntValue even for a long
            // shift.
            Assert.Equal(2L, Int64Value.ShiftLeft(new Int64Value(1), new IntValue(65)).GetValue());
            Assert.Equal(-4L, Int64Value.ShiftRight(new Int64Value(-8), new IntValue(65), false).GetValue());
            Assert.Equal(0x7FFFFFFFFFFFFFFCL, Int64Value.ShiftRight(new Int64Value(-8), new IntValue(65), true).GetValue());
        }

        [Fact]
        public void NegationAndBitwiseOperations()
        {
            Assert.Equal(-5, IntValue.Negate(new IntValue(5)).GetValue());
            Assert.Equal(15, IntValue.BitwiseOr(new IntValue(12), new IntValue(3)).GetValue());
            Assert.Equal(6, IntValue.BitwiseXor(new IntValue(12), new IntValue(10)).GetValue());
            Assert.Equal(-1, IntValue.BitwiseNot(new IntValue(0)).GetValue());
            // long.MinValue has no positive counterpart, so negation wraps back to it without
            // throwing.
            Assert.Equal(long.MinValue, Int64Value.Negate(new Int64Value(long.MinValue)).GetValue());
            // 1100 & 1010 is 1000, or 8; OR and XOR of the same operands give 14 and 6.
            Assert.Equal(8L, Int64Value.BitwiseAnd(new Int64Value(12), new Int64Value(10)).GetValue());
            Assert.Equal(14L, Int64Value.BitwiseOr(new Int64Value(12), new Int64Value(10)).GetValue());
            Assert.Equal(6L, Int64Value.BitwiseXor(new Int64Value(12), new Int64Value(10)).GetValue());
            Assert.Equal(-1L, Int64Value.BitwiseNot(new Int64Value(0)).GetValue());
        }

        [Fact]
        public void IntegerCompareFlagsFollowSignedness()
        {
            Assert.Equal(1, IntValue.Compare(new IntValue(-1), new IntValue(1), false).GetValue());
            // Unsigned, -1 reads as 4294967295, so it is greater than 1, giving flag 2.
            Assert.Equal(2, IntValue.Compare(new IntValue(-1), new IntValue(1), true).GetValue());
            Assert.Equal(16, IntValue.Compare(new IntValue(7), new IntValue(7), true).GetValue());
            Assert.Equal(1, Int64Value.Compare(new Int64Value(-1), new Int64Value(1), false).GetValue());
            Assert.Equal(2, Int64Value.Compare(new Int64Value(-1), new Int64Value(1), true).GetValue());
            Assert.Equal(16, Int64Value.Compare(new Int64Value(7), new Int64Value(7), false).GetValue());
        }

        [Fact]
        public void FloatingPointCompareReportsNaNAsLess()
        {
            // A NaN operand yields flag 1, the same as less; even NaN against itself gives 1, not
            // the equal flag.
            Assert.Equal(1, ComparisonFactory.Compare(new ComparisonFactory(float.NaN), new ComparisonFactory(1), false).GetValue());
            Assert.Equal(2, ComparisonFactory.Compare(new ComparisonFactory(2), new ComparisonFactory(1), false).GetValue());
            Assert.Equal(1, DoubleValue.Compare(new DoubleValue(double.NaN), new DoubleValue(double.NaN), false).GetValue());
            Assert.Equal(16, DoubleValue.Compare(new DoubleValue(0.5), new DoubleValue(0.5), false).GetValue());
        }

        [Fact]
        public void UnsignedFloatingPointOperandsAreReadThroughResolve()
        {
            // With the unsigned flag, the long -1 is read as 18446744073709551615 before the float
            // multiply; without the flag, the next line keeps -1.
            Assert.Equal(18446744073709551615f, ComparisonFactory.Multiply(new Int64Value(-1), new ComparisonFactory(1), false, true).GetValue());
            Assert.Equal(-1f, ComparisonFactory.Subtract(new IntValue(-1), new ComparisonFactory(0), false, false).GetValue());
            // An unsigned int operand widens as uint: -1 gives 4294967295.0, not the 64-bit
            // maximum.
            Assert.Equal(4294967295.0, DoubleValue.Add(new IntValue(-1), new DoubleValue(0), false, true).GetValue());
            Assert.Equal(2, DoubleValue.Compare(new Int64Value(-1), new DoubleValue(1), true).GetValue());
            Assert.Equal(0.25, DoubleValue.Divide(new DoubleValue(1), new DoubleValue(4), false).GetValue());
            // Float division by zero gives infinity instead of the DivideByZeroException that
            // integer Divide throws.
            Assert.Equal(float.PositiveInfinity, ComparisonFactory.Divide(new ComparisonFactory(1), new ComparisonFactory(0), true).GetValue());
        }

        [Fact]
        public void ConvertToThrowsOutsideTheTargetRange()
        {
            // Read signed, -1 is below uint's range; read unsigned, on the next line, it is
            // 4294967295 and fits.
            Assert.Throws<OverflowException>(() => new IntValue(-1).ConvertTo(typeof(uint), false));
            Assert.Equal(uint.MaxValue, new IntValue(-1).ConvertTo(typeof(uint), true));
            Assert.Throws<OverflowException>(() => new IntValue(-1).ConvertTo(typeof(int), true));
            Assert.Throws<OverflowException>(() => new IntValue(300).ConvertTo(typeof(byte), false));
            Assert.Equal(18446744073709551615.0, new Int64Value(-1).ConvertTo(typeof(double), true));
            // A float target from Int64Value is expected to throw ArgumentException rather than
            // give a value.
            Assert.Throws<ArgumentException>(() => new Int64Value(5).ConvertTo(typeof(float), false));
            Assert.Equal(0x80000000u, new EnumAccessor(Wide.High).AsUInt32());
            Assert.Equal(0x80000000u, new EnumAccessor(Wide.High).ConvertTo(typeof(uint), true));
            // The same enum value, read through ConvertTo with the unsigned flag clear, is refused
            // for uint.
            Assert.Throws<OverflowException>(() => new EnumAccessor(Wide.High).ConvertTo(typeof(uint), false));
            // IntPtr -1 read signed is below ulong's range; read unsigned, on the next line, it is
            // all ones.
            Assert.Throws<OverflowException>(() => new IntPtrAccessor(new IntPtr(-1)).ConvertTo(typeof(ulong), false));
            Assert.Equal(ulong.MaxValue, new IntPtrAccessor(new IntPtr(-1)).ConvertTo(typeof(ulong), true));
            Assert.Equal(new IntPtr(-1), new UIntPtrAccessor(UIntPtr.MaxValue).AsIntPtr());
        }

        [Fact]
        public void ResolveAndDescriptorsKeepTheBits()
        {
            Assert.Equal(uint.MaxValue, new IntValue(-1).Resolve().GetValue());
            Assert.Equal(ulong.MaxValue, new Int64Value(-1).Resolve().GetValue());
            // AsUInt64 on an int widens through uint, so -1 gives 4294967295 rather than
            // ulong.MaxValue.
            Assert.Equal(4294967295UL, new IntValue(-1).AsUInt64());
            // AsByte keeps the low eight bits instead of throwing: 300 - 256 is 44.
            Assert.Equal((byte)44, new Int64Value(300).AsByte());
            // Signed types widen with their sign and unsigned ones with zeros: short -1 stays -1,
            // and ushort 65535 stays 65535.
            Assert.Equal(-1, Assert.IsType<IntValue>(new Int16Value(-1).GetDescriptor()).GetValue());
            Assert.Equal(65535, new UInt16Value(65535).GetDescriptor().GetValue());
            Assert.Equal(1, new BoolValue(true).GetDescriptor().GetValue());
            Assert.Equal(65, new CharValue('A').GetDescriptor().GetValue());
            Assert.Equal(255, new ByteValue(255).GetDescriptor().GetValue());
            Assert.Equal(-1, new SByteValue(-1).GetDescriptor().GetValue());
            // uint.MaxValue on the stack is the int with the same bits, -1; ulong.MaxValue
            // likewise becomes the Int64Value -1.
            Assert.Equal(-1, new UInt32Value(uint.MaxValue).GetDescriptor().GetValue());
            Assert.Equal(-1L, Assert.IsType<Int64Value>(new ULongValue(ulong.MaxValue).GetDescriptor()).GetValue());
        }

        [Fact]
        public unsafe void PointerDifferencesAndComparesKeepThePointerType()
        {
            CallFactory low = new CallFactory(Pointer.Box((void*)3, typeof(int*)), typeof(int*));
            CallFactory high = new CallFactory(Pointer.Box((void*)11, typeof(int*)), typeof(int*));
            // The difference is 11 - 3 = 8 in bytes, not 2 int elements, and it keeps the int*
            // type.
            StackValue difference = CallFactory.SubtractPointers(high, low, false, false);
            Assert.Equal(8L, difference.AsInt64());
            Assert.Equal(typeof(int*), difference.GetValueType());
            // Unchecked unsigned, 3 - 5 wraps to the bits of -2; checked, on the next line, it
            // throws.
            Assert.Equal(-2L, CallFactory.SubtractPointers(low, new IntValue(5), false, true).AsInt64());
            Assert.Throws<OverflowException>(() => CallFactory.SubtractPointers(low, new IntValue(5), true, true));
            Assert.Equal(1, CallFactory.CompareValues(low, high, false).GetValue());
            // Unsigned, -1 reads as the largest address, so it is greater than 3.
            Assert.Equal(2, CallFactory.CompareValues(new IntValue(-1), low, true).GetValue());
            Assert.Equal(16, CallFactory.CompareValues(low, low.Unwrap(), false).GetValue());
            Assert.Equal(11L, high.ConvertTo(typeof(long), false));
        }

        [Fact]
        public unsafe void FieldOfAStructBehindAPointerIsRead()
        {
            StackValueTests.Point point = new StackValueTests.Point { X = 7, Y = 8 };
            // The pointer is the address of the local struct, so FieldAccessor reads Y through it
            // and gets 8.
            CallFactory pointer = new CallFactory(Pointer.Box(&point, typeof(StackValueTests.Point*)), typeof(StackValueTests.Point*));
            Assert.Equal(8, new FieldAccessor(typeof(StackValueTests.Point).GetField("Y"), pointer).GetValue());
        }
    }
}
