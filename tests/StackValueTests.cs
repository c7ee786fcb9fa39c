/*
 * Runs one short check per kind of work the stack values do: integer and float arithmetic, pointer
 * offsets, checked conversion, enum and method holders, and field writes through an object
 * location. Point and Holder give the value-type and reference-type targets that the other test
 * classes reuse.
 */
using System;
using System.Reflection;
using Xunit;

public partial class Arithmetic
{
    /// <summary>
    /// One short test for each kind of work the stack values do, through the classes as the
    /// interpreter joins them.
    /// </summary>
    public class StackValueTests
    {
        public struct Point
        {
            public int X;

            public int Y;
        }

        public class Holder
        {
            public int Number;
        }

        [Fact]
        public void IntValueAddsSubtractsAndMultiplies()
        {
            Assert.Equal(5, IntValue.Add(new IntValue(2), new IntValue(3), false, false).GetValue());
            Assert.Equal(-1, IntValue.Subtract(new IntValue(2), new IntValue(3), false, false).GetValue());
            Assert.Equal(-6, IntValue.Multiply(new IntValue(2), new IntValue(-3), false, false).GetValue());
        }

        [Fact]
        public void Int64ValueAddsSubtractsAndMultiplies()
        {
            // 5000000000 exceeds int range, so the sum shows Int64Value keeping all 64 bits.
            Assert.Equal(5000000000L, Int64Value.Add(new Int64Value(2000000000), new Int64Value(3000000000), false, false).GetValue());
            Assert.Equal(-1L, Int64Value.Subtract(new Int64Value(2), new Int64Value(3), false, false).GetValue());
            Assert.Equal(-12L, Int64Value.Multiply(new Int64Value(3), new Int64Value(-4), false, false).GetValue());
        }

        [Fact]
        public void FloatAndDoubleValuesAdd()
        {
            Assert.Equal(3.75f, ComparisonFactory.Add(new ComparisonFactory(1.5f), new ComparisonFactory(2.25f), false, false).GetValue());
            Assert.Equal(0.75, DoubleValue.Add(new DoubleValue(1), new DoubleValue(-0.25), false, false).GetValue());
        }

        [Fact]
        public unsafe void PointerPlusOffsetKeepsThePointerType()
        {
            CallFactory pointer = new CallFactory(Pointer.Box((void*)1000, typeof(int*)), typeof(int*));
            // Adding 8 to address 1000 gives 1008 in bytes, and the sum keeps the int* type.
            StackValue sum = CallFactory.Add(pointer, new IntValue(8), false, false);
            Assert.Equal(1008L, sum.AsInt64());
            Assert.Equal(typeof(int*), sum.GetValueType());
            // A non-zero address reads as true; 1000 - 1000 is zero and reads as false.
            Assert.True(sum.ToBoolean());
            Assert.False(CallFactory.Add(pointer, new IntValue(-1000), false, false).ToBoolean());
        }

        [Fact]
        public void IntValueConvertsCheckedToByte()
        {
            // 200 is within byte range, so even the signed checked conversion succeeds.
            Assert.Equal((byte)200, new IntValue(200).ConvertTo(typeof(byte), false));
        }

        [Fact]
        public void ObjectValuesHoldEnumAndMethod()
        {
            EnumAccessor day = new EnumAccessor(DayOfWeek.Friday);
            Assert.Equal(DayOfWeek.Friday, day.GetValue());
            // AsInt32 reads Friday as its underlying number, 5.
            Assert.Equal(5, day.AsInt32());
            MethodBase method = typeof(Math).GetMethod("Abs", new[] { typeof(int) });
            // The method value reads as an IntPtr equal to the function pointer of the method's
            // handle.
            Assert.Equal(method.MethodHandle.GetFunctionPointer(), new MethodBaseValue(method).AsIntPtr());
        }

        [Fact]
        public void FieldAccessorWritesAndReadsAnObjectField()
        {
            Holder holder = new Holder();
            FieldAccessor field = new FieldAccessor(typeof(Holder).GetField("Number"), new ExceptionValue(holder));
            // The write lands in the Holder instance itself, and a read returns it.
            field.SetValue(7);
            Assert.Equal(7, holder.Number);
            Assert.Equal(7, field.GetValue());
        }
    }
}
