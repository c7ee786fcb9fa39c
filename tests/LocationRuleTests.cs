/*
 * Checks how the object values and locations compare, copy, refuse input and pass reads and writes
 * on to what they wrap, from boxed objects and array elements to raw unmanaged memory. Each test
 * builds a location around a real target, writes through it, then asserts on the target itself.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

public partial class Arithmetic
{
    /// <summary>
    /// The rules and error paths that the object values and the locations rest on.
    /// </summary>
    public class LocationRuleTests
    {
        [Fact]
        public void ReferencesCompareByIdentity()
        {
            object boxed = 1;
            // Two separate boxes of 1 are different objects, so the flag is 1, not 16; a non-null
            // reference against null gives 2.
            Assert.Equal(1, ExceptionValue.Compare(new ExceptionValue(1), new ExceptionValue(1)).GetValue());
            Assert.Equal(16, ExceptionValue.Compare(new ExceptionValue(boxed), new ExceptionValue(boxed)).GetValue());
            Assert.Equal(2, ExceptionValue.Compare(new ExceptionValue(boxed), new ExceptionValue(null)).GetValue());
        }

        [Fact]
        public void HandleValueCopiesStructsAndRefusesClasses()
        {
            HandleValue handle = new HandleValue(new StackValueTests.Point { X = 1 });
            // Unwrap gives a separate boxed copy, so setting X on it leaves the handle's X at 1.
            object copy = handle.Unwrap().GetValue();
            typeof(StackValueTests.Point).GetField("X").SetValue(copy, 5);
            Assert.Equal(1, ((StackValueTests.Point)handle.GetValue()).X);
            Assert.Equal(5, ((StackValueTests.Point)copy).X);
            // Holder is a class, and HandleValue refuses it both when set and when constructed.
            Assert.Throws<ArgumentException>(() => handle.SetValue(new StackValueTests.Holder()));
            Assert.Throws<ArgumentException>(() => new HandleValue(new StackValueTests.Holder()));
        }

        [Fact]
        public void ArrayElementsNarrowAndStructFieldsWriteBack()
        {
            byte[] bytes = new byte[1];
            ArrayElementAccessor element = new ArrayElementAccessor(bytes, 0);
            element.SetValue(200);
            Assert.Equal((byte)200, bytes[0]);
            // Writes narrow to the element type with a range check: 200 fits a byte, but 300
            // throws.
            Assert.Throws<OverflowException>(() => element.SetValue(300));
            StackValueTests.Point[] points = new StackValueTests.Point[2];
            // The field write lands in the array slot itself, not in a copy of the struct.
            new FieldAccessor(typeof(StackValueTests.Point).GetField("Y"), new ArrayElementAccessor(points, 1)).SetValue(9);
            Assert.Equal(9, points[1].Y);
        }

        [Fact]
        public void PointerValueWritesAndReadsRawMemory()
        {
            // Eight bytes hold the widest values written, a long or a double.
            IntPtr memory = Marshal.AllocHGlobal(8);
            try
            {
                // With object as its type, the location reads only through the typed As methods,
                // and GetValue throws at the end.
                PointerValue raw = new PointerValue(memory, typeof(object));
                raw.SetValue((short)-2);
                Assert.Equal((short)-2, raw.AsInt16());
                Assert.Equal((ushort)65534, raw.AsUInt16());
                raw.SetValue(1.0f);
                // 1.0f stored as raw bits reads back as the int 0x3F800000.
                Assert.Equal(0x3F800000, raw.AsInt32());
                Assert.Equal(1.0f, raw.AsSingle());
                raw.SetValue(-5L);
                Assert.Equal(18446744073709551611UL, raw.AsUInt64());
                raw.SetValue(2.5);
                Assert.Equal(2.5, raw.AsDouble());
                Assert.Throws<InvalidOperationException>(() => raw.GetValue());
                PointerValue structure = new PointerValue(memory, typeof(int));
                structure.SetValue(123);
                Assert.Equal(123, structure.GetValue());
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }

        [Fact]
        public void ForwardingLocationsPassWritesOn()
        {
            IntValue inner = new IntValue(3);
            new ValueWrapper(inner).SetValue(4);
            Assert.Equal(4, inner.GetValue());
            BoolValue first = new BoolValue(false);
            IntValue second = new IntValue(0);
            // One write reaches both targets, each converted to its own type: 5 becomes true in
            // the bool and 1 in the int.
            new PairVariant(first, second).SetValue(5);
            Assert.True((bool)first.GetValue());
            Assert.Equal(1, second.GetValue());
        }

        [Fact]
        public void SynchronizedVariantForwardsAndRefusesUnwrap()
        {
            StackValueTests.Holder holder = new StackValueTests.Holder();
            SynchronizedVariant variant = new SynchronizedVariant(new FieldAccessor(typeof(StackValueTests.Holder).GetField("Number"), new ExceptionValue(holder)));
            variant.SetValue(8);
            Assert.Equal(8, holder.Number);
            Assert.Equal(8, variant.AsInt32());
            Assert.Equal(8.0, variant.AsDouble());
            Assert.Throws<InvalidOperationException>(() => variant.Unwrap());
        }
    }
}
