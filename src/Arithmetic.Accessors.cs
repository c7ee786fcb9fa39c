/*
 * Wraps individual storage locations as stack values that can be read, converted and written back:
 * an instance field, an array element, a raw unmanaged address, and boxed native-int, enum and
 * reflected-method values. The native-int and enum wrappers keep the original value for identity
 * and cache a numeric 32- or 64-bit inner value, picked by pointer size or enum underlying type,
 * to which most numeric conversions are passed. Writes go through SetValue. Field writes are
 * passed to the owning value's SetFieldValue, so a boxed struct held in an array element can be
 * written back after the field changes.
 */
using System;
using System.Reflection;

public partial class Arithmetic {
    private sealed partial class FieldAccessor : Arithmetic.AccessorBase
    {
        /// <summary>
        /// Reports the declared type of the field, not the runtime type of whatever it currently
        /// holds.
        /// </summary>
        public override System.Type GetValueType()
        {
            return this.field.FieldType;
        }

        /// <summary>
        /// The owner does the actual write, so when the owner is an array element holding a struct
        /// the updated copy is also stored back into the array.
        /// </summary>
        public override void SetValue(object value)
        {
            this.owner.SetFieldValue(this.field, value);
        }

        /// <summary>
        /// Both arguments are stored as given; later reads and writes assume owner is the value
        /// whose field this is.
        /// </summary>
        public FieldAccessor(System.Reflection.FieldInfo fieldInfo, Arithmetic.StackValue owner)
        {
            this.field = fieldInfo;
            this.owner = owner;
        }
    }

    private sealed partial class ArrayElementAccessor : Arithmetic.AccessorBase
    {
        private int index;

        private System.Array array;

        public ArrayElementAccessor(System.Array array, int index)
        {
            this.array = array;
            this.index = index;
        }

        /// <summary>
        /// Returns a fresh accessor over the same array and slot, so writes through the copy still
        /// land in the shared array.
        /// </summary>
        public override Arithmetic.StackValue Unwrap()
        {
            return new Arithmetic.ArrayElementAccessor(this.array, this.index);
        }

        public override object GetValue()
        {
            return this.array.GetValue(this.index);
        }

        public override System.Type GetValueType()
        {
            // Uses the array's element type, so for an object[] this is object even if the slot
            // holds an int.
            return this.array.GetType().GetElementType();
        }

        /// <summary>
        /// Array.GetValue boxes a struct element, and FieldInfo.SetValue changes only that boxed
        /// copy. Storing the box back is what makes the change visible in the array. For example,
        /// setting field X to 5 on an element of a Point[] edits the box, then SetValue writes it
        /// back. Reference-type elements are edited in place and need no write-back.
        /// </summary>
        public override void SetFieldValue(System.Reflection.FieldInfo fieldInfo, object value)
        {
            object item = this.GetValue();
            fieldInfo.SetValue(item, value);
            if (item is ValueType)
            {
                this.SetValue(item);
            }
        }

        /// <summary>
        /// Integer and char element types get the incoming value converted first, because
        /// Array.SetValue will not widen or narrow a boxed value to a different primitive. For
        /// example, writing a boxed int 65 into a char[] stores 'A', and writing 300 into a byte[]
        /// makes Convert.ToByte throw OverflowException. Any other element type gets the value as
        /// is.
        /// </summary>
        public override void SetValue(object value)
        {
            switch (System.Type.GetTypeCode(this.array.GetType().GetElementType()))
            {
                case TypeCode.Char:
                    value = System.Convert.ToChar(value);
                    break;
                case TypeCode.SByte:
                    value = System.Convert.ToSByte(value);
                    break;
                case TypeCode.Byte:
                    value = System.Convert.ToByte(value);
                    break;
                case TypeCode.Int16:
                    value = System.Convert.ToInt16(value);
                    break;
                case TypeCode.UInt16:
                    value = System.Convert.ToUInt16(value);
                    break;
                case TypeCode.Int32:
                    value = System.Convert.ToInt32(value);
                    break;
                case TypeCode.UInt32:
                    value = System.Convert.ToUInt32(value);
                    break;
                case TypeCode.Int64:
                    value = System.Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    value = System.Convert.ToUInt64(value);
                    break;
            }
            this.array.SetValue(value, this.index);
        }
    }

    /// <summary>
    /// Holds a reflected method or constructor as a stack value; the reference may be null.
    /// </summary>
    private sealed class MethodBaseValue : Arithmetic.VariantBase
    {
        private System.Reflection.MethodBase method;

        public override System.Type GetValueType()
        {
            return typeof(System.Reflection.MethodBase);
        }

        public override void SetValue(object value)
        {
            // A null value passes the cast and leaves the method empty, which ToBoolean then
            // reports as false.
            this.method = (System.Reflection.MethodBase)value;
        }

        public override bool ToBoolean()
        {
            return this.method != null;
        }

        /// <summary>
        /// The new wrapper refers to the same MethodBase object; only the wrapper is new.
        /// </summary>
        public override Arithmetic.StackValue Unwrap()
        {
            return new Arithmetic.MethodBaseValue(this.method);
        }

        public override object GetValue()
        {
            return this.method;
        }

        /// <summary>
        /// Gets the native entry point from the method's runtime handle; this needs a non-null
        /// method, since the member access is made on it directly.
        /// </summary>
        public override nint AsIntPtr()
        {
            return this.method.MethodHandle.GetFunctionPointer();
        }

        public MethodBaseValue(System.Reflection.MethodBase methodBase)
        {
            this.method = methodBase;
        }
    }

    private sealed partial class IntPtrAccessor : Arithmetic.VariantBase
    {
        /// <summary>
        /// Numeric view of pointer, rebuilt whenever pointer changes; every As* conversion except
        /// AsIntPtr reads from it.
        /// </summary>
        private Arithmetic.StackValue inner;

        private nint pointer;

        public IntPtrAccessor(System.IntPtr value)
        {
            this.pointer = value;
            // inner must be built from the same value as pointer, or conversions and GetValue
            // would disagree.
            this.inner = Arithmetic.IntPtrAccessor.CreateFromIntPtr(this.pointer);
        }

        public override nuint AsUIntPtr()
        {
            return this.inner.AsUIntPtr();
        }

        public override ushort AsUInt16()
        {
            return this.inner.AsUInt16();
        }

        public override uint AsUInt32()
        {
            return this.inner.AsUInt32();
        }

        public override float AsSingle()
        {
            return this.inner.AsSingle();
        }

        public override System.TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        /// <summary>
        /// Unboxing with (nint) needs a boxed IntPtr exactly; a boxed int or long throws
        /// InvalidCastException. inner is rebuilt afterwards to stay in step.
        /// </summary>
        public override void SetValue(object value)
        {
            this.pointer = (nint)value;
            this.inner = Arithmetic.IntPtrAccessor.CreateFromIntPtr(this.pointer);
        }

        public override sbyte AsSByte()
        {
            return this.inner.AsSByte();
        }

        public override double AsDouble()
        {
            return this.inner.AsDouble();
        }

        public override int AsInt32()
        {
            return this.inner.AsInt32();
        }

        public override bool ToBoolean()
        {
            // Tested on the raw pointer, so any non-zero address is true.
            return this.pointer != System.IntPtr.Zero;
        }

        public override long AsInt64()
        {
            return this.inner.AsInt64();
        }

        public override ulong AsUInt64()
        {
            return this.inner.AsUInt64();
        }

        public override Arithmetic.StackValue Unwrap()
        {
            return new Arithmetic.IntPtrAccessor(this.pointer);
        }

        public override byte AsByte()
        {
            return this.inner.AsByte();
        }

        /// <summary>
        /// Matches the process pointer width: a 4-byte IntPtr becomes a 32-bit IntValue, otherwise
        /// a 64-bit Int64Value, so arithmetic runs at native width.
        /// </summary>
        private static Arithmetic.StackValue CreateFromIntPtr(System.IntPtr value)
        {
            if (System.IntPtr.Size == 4)
            {
                return new Arithmetic.IntValue(value.ToInt32());
            }
            return new Arithmetic.Int64Value(value.ToInt64());
        }

        public override object ConvertTo(System.Type type, bool isUnsigned)
        {
            return this.inner.ConvertTo(type, isUnsigned);
        }

        public override object GetValue()
        {
            // Returns the boxed IntPtr itself, not the numeric inner value.
            return this.pointer;
        }

        public override unsafe void* ToPointer()
        {
            return this.pointer.ToPointer();
        }

        public override short AsInt16()
        {
            return this.inner.AsInt16();
        }

        public override nint AsIntPtr()
        {
            return this.pointer;
        }
    }

    private sealed partial class UIntPtrAccessor : Arithmetic.VariantBase
    {
        /// <summary>
        /// Signed numeric view of pointer, rebuilt on every SetValue; AsUIntPtr, ToPointer,
        /// ToBoolean and GetValue bypass it.
        /// </summary>
        private Arithmetic.StackValue inner;

        private nuint pointer;

        public UIntPtrAccessor(System.UIntPtr value)
        {
            this.pointer = value;
            this.inner = Arithmetic.UIntPtrAccessor.CreateFromUIntPtr(this.pointer);
        }

        public override byte AsByte()
        {
            return this.inner.AsByte();
        }

        public override nuint AsUIntPtr()
        {
            return this.pointer;
        }

        /// <summary>
        /// Always nuint, whatever width inner was built with.
        /// </summary>
        public override System.Type GetValueType()
        {
            return typeof(nuint);
        }

        public override float AsSingle()
        {
            return this.inner.AsSingle();
        }

        public override Arithmetic.StackValue Unwrap()
        {
            return new Arithmetic.UIntPtrAccessor(this.pointer);
        }

        public override object GetValue()
        {
            return this.pointer;
        }

        public override System.TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        public override ulong AsUInt64()
        {
            return this.inner.AsUInt64();
        }

        public override double AsDouble()
        {
            return this.inner.AsDouble();
        }

        public override long AsInt64()
        {
            return this.inner.AsInt64();
        }

        public override bool ToBoolean()
        {
            return this.pointer != System.UIntPtr.Zero;
        }

        public override int AsInt32()
        {
            return this.inner.AsInt32();
        }

        public override uint AsUInt32()
        {
            return this.inner.AsUInt32();
        }

        /// <summary>
        /// Passed through the signed inner value, so the bits carry over unchanged rather than
        /// being range checked.
        /// </summary>
        public override nint AsIntPtr()
        {
            return this.inner.AsIntPtr();
        }

        public override object ConvertTo(System.Type type, bool isUnsigned)
        {
            return this.inner.ConvertTo(type, isUnsigned);
        }

        public override ushort AsUInt16()
        {
            return this.inner.AsUInt16();
        }

        public override unsafe void* ToPointer()
        {
            return this.pointer.ToPointer();
        }

        /// <summary>
        /// The unsigned value is stored in a signed slot of the same width. In the default
        /// unchecked context the casts keep the bits, so 0xFFFFFFFF on a 32-bit process becomes
        /// IntValue -1, and UInt64.MaxValue on 64-bit becomes Int64Value -1.
        /// </summary>
        private static Arithmetic.StackValue CreateFromUIntPtr(System.UIntPtr value)
        {
            if (System.IntPtr.Size == 4)
            {
                return new Arithmetic.IntValue((int)value.ToUInt32());
            }
            return new Arithmetic.Int64Value((long)value.ToUInt64());
        }

        public override short AsInt16()
        {
            return this.inner.AsInt16();
        }

        /// <summary>
        /// Needs a boxed UIntPtr exactly; other boxed integers fail the unboxing cast.
        /// </summary>
        public override void SetValue(object value)
        {
            this.pointer = (nuint)value;
            this.inner = Arithmetic.UIntPtrAccessor.CreateFromUIntPtr(this.pointer);
        }

        public override sbyte AsSByte()
        {
            return this.inner.AsSByte();
        }
    }

    /// <summary>
    /// Presents an enum value as its underlying integer while remembering the enum type for
    /// GetValue and GetValueType.
    /// </summary>
    private sealed class EnumAccessor : Arithmetic.VariantBase
    {
        private Arithmetic.StackValue inner;

        private System.Enum enumValue;

        public override ushort AsUInt16()
        {
            return this.inner.AsUInt16();
        }

        /// <summary>
        /// Picks the width from the pointer size and reads it through this accessor's own AsUInt32
        /// or AsUInt64, which go to inner.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            ulong value;
            if (System.IntPtr.Size != 4)
            {
                value = this.AsUInt64();
            }
            else
            {
                value = this.AsUInt32();
            }
            return new System.UIntPtr(value);
        }

        public override uint AsUInt32()
        {
            return this.inner.AsUInt32();
        }

        public override int AsInt32()
        {
            return this.inner.AsInt32();
        }

        public override System.TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        public override Arithmetic.StackValue Unwrap()
        {
            return new Arithmetic.EnumAccessor(this.enumValue);
        }

        /// <summary>
        /// Enum.GetTypeCode reports the underlying integer type. Types up to 32 bits go into
        /// IntValue and 64-bit types into Int64Value. Unsigned values are reinterpreted, so a
        /// uint-based member 0x80000000 becomes int.MinValue. An underlying type outside these
        /// eight throws InvalidOperationException.
        /// </summary>
        private static Arithmetic.StackValue CreateFromEnum(System.Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Arithmetic.IntValue(System.Convert.ToInt32(value));
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Arithmetic.IntValue((int)System.Convert.ToUInt32(value));
                case TypeCode.Int64:
                    return new Arithmetic.Int64Value(System.Convert.ToInt64(value));
                case TypeCode.UInt64:
                    return new Arithmetic.Int64Value((long)System.Convert.ToUInt64(value));
                default:
                    throw new System.InvalidOperationException();
            }
        }

        public override long AsInt64()
        {
            return this.inner.AsInt64();
        }

        /// <summary>
        /// Resolution is passed to the numeric inner value, so whatever it returns is not wrapped
        /// in an EnumAccessor.
        /// </summary>
        public override Arithmetic.StackValue Resolve()
        {
            return this.inner.Resolve();
        }

        public override byte AsByte()
        {
            return this.inner.AsByte();
        }

        public override ulong AsUInt64()
        {
            return this.inner.AsUInt64();
        }

        public override float AsSingle()
        {
            return this.inner.AsSingle();
        }

        /// <summary>
        /// Sign-extends through AsInt32 on a 32-bit process; on 64-bit reads the full AsInt64
        /// value.
        /// </summary>
        public override nint AsIntPtr()
        {
            long value;
            if (System.IntPtr.Size != 4)
            {
                value = this.AsInt64();
            }
            else
            {
                value = this.AsInt32();
            }
            return new System.IntPtr(value);
        }

        public override sbyte AsSByte()
        {
            return this.inner.AsSByte();
        }

        public override object ConvertTo(System.Type type, bool isUnsigned)
        {
            return this.inner.ConvertTo(type, isUnsigned);
        }

        public override System.Type GetValueType()
        {
            // The runtime enum type of the stored value, not the underlying integer type.
            return this.enumValue.GetType();
        }

        public override object GetValue()
        {
            return this.enumValue;
        }

        /// <summary>
        /// Null is rejected because CreateFromEnum needs a value to read the type code from; a
        /// non-enum value fails the cast with InvalidCastException.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            this.enumValue = (System.Enum)value;
            this.inner = Arithmetic.EnumAccessor.CreateFromEnum(this.enumValue);
        }

        public override short AsInt16()
        {
            return this.inner.AsInt16();
        }

        public override double AsDouble()
        {
            return this.inner.AsDouble();
        }

        /// <summary>
        /// Same null rule as SetValue; inner is built at once so every conversion works straight
        /// after construction.
        /// </summary>
        public EnumAccessor(System.Enum value)
        {
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            this.enumValue = value;
            this.inner = Arithmetic.EnumAccessor.CreateFromEnum(this.enumValue);
        }
    }

    private sealed partial class PointerValue : Arithmetic.AccessorBase
    {
        /// <summary>
        /// Declared type of the data at address; only its IsValueType flag is consulted, deciding
        /// between structure marshaling and primitive writes.
        /// </summary>
        private System.Type targetType;

        /// <summary>
        /// Raw unmanaged address. Every read and write goes through Marshal at this location with
        /// no bounds or null checks of its own.
        /// </summary>
        private nint address;

        public override byte AsByte()
        {
            return System.Runtime.InteropServices.Marshal.ReadByte(this.address);
        }

        /// <summary>
        /// The copy points at the same memory, so writes through either are seen by both.
        /// </summary>
        public override Arithmetic.StackValue Unwrap()
        {
            return new Arithmetic.PointerValue(this.address, this.targetType);
        }

        /// <summary>
        /// On a 32-bit process the 4 bytes are widened through uint, so 0xFFFFFFFF stays 4294967295
        /// instead of sign-extending.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            long value;
            if (System.IntPtr.Size != 4)
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt64(this.address);
            }
            else
            {
                value = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(this.address);
            }
            return new System.UIntPtr((ulong)value);
        }

        public override sbyte AsSByte()
        {
            // Reads one byte and reinterprets it, so 0xFF gives -1.
            return (sbyte)System.Runtime.InteropServices.Marshal.ReadByte(this.address);
        }

        /// <summary>
        /// Unlike AsUIntPtr, the 32-bit read is sign-extended: 0xFFFFFFFF gives IntPtr -1.
        /// </summary>
        public override nint AsIntPtr()
        {
            long value;
            if (System.IntPtr.Size == 4)
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt32(this.address);
            }
            else
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt64(this.address);
            }
            return new System.IntPtr(value);
        }

        /// <summary>
        /// Only value types can be copied out with PtrToStructure here; reference targets throw
        /// InvalidOperationException.
        /// </summary>
        public override object GetValue()
        {
            if (!this.targetType.IsValueType)
            {
                throw new System.InvalidOperationException();
            }
            return System.Runtime.InteropServices.Marshal.PtrToStructure(this.address, this.targetType);
        }

        public override double AsDouble()
        {
            // Reads 8 bytes and reinterprets the bit pattern through a byte array; no numeric
            // conversion takes place.
            long bits = System.Runtime.InteropServices.Marshal.ReadInt64(this.address);
            byte[] value = System.BitConverter.GetBytes(bits);
            return System.BitConverter.ToDouble(value, 0);
        }

        /// <summary>
        /// Value types are marshaled as a whole structure without freeing the old contents.
        /// Otherwise the runtime type of value, not targetType, decides how many bytes are written.
        /// </summary>
        public override void SetValue(object value)
        {
            // Null cannot be marshaled or type-coded, so it is refused before either branch.
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            if (this.targetType.IsValueType)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(value, this.address, false);
                return;
            }
            // Each case writes exactly the width of the value's own type. A Char writes two bytes.
            // A Single is written as its 32-bit IEEE pattern, so 1.0f stores 0x3F800000. Unsigned
            // values are cast to the signed type of the same width before writing. Bool, Decimal,
            // String and other type codes throw ArgumentException.
            switch (System.Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Char:
                    System.Runtime.InteropServices.Marshal.WriteInt16(this.address, System.Convert.ToChar(value));
                    return;
                case TypeCode.SByte:
                    System.Runtime.InteropServices.Marshal.WriteByte(this.address, (byte)System.Convert.ToSByte(value));
                    return;
                case TypeCode.Byte:
                    System.Runtime.InteropServices.Marshal.WriteByte(this.address, System.Convert.ToByte(value));
                    return;
                case TypeCode.Int16:
                    System.Runtime.InteropServices.Marshal.WriteInt16(this.address, System.Convert.ToInt16(value));
                    return;
                case TypeCode.UInt16:
                    System.Runtime.InteropServices.Marshal.WriteInt16(this.address, (short)System.Convert.ToUInt16(value));
                    return;
                case TypeCode.Int32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(this.address, System.Convert.ToInt32(value));
                    return;
                case TypeCode.UInt32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(this.address, (int)System.Convert.ToUInt32(value));
                    return;
                case TypeCode.Int64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(this.address, System.Convert.ToInt64(value));
                    return;
                case TypeCode.UInt64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(this.address, (long)System.Convert.ToUInt64(value));
                    return;
                case TypeCode.Single:
                    System.Runtime.InteropServices.Marshal.WriteInt32(this.address, System.BitConverter.ToInt32(System.BitConverter.GetBytes(System.Convert.ToSingle(value)), 0));
                    return;
                case TypeCode.Double:
                    System.Runtime.InteropServices.Marshal.WriteInt64(this.address, System.BitConverter.ToInt64(System.BitConverter.GetBytes(System.Convert.ToDouble(value)), 0));
                    return;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Empty, since the bytes at the address carry no type code of their own.
        /// </summary>
        public override System.TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public override short AsInt16()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt16(this.address);
        }

        public override int AsInt32()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt32(this.address);
        }

        public override ulong AsUInt64()
        {
            return (ulong)System.Runtime.InteropServices.Marshal.ReadInt64(this.address);
        }

        public override uint AsUInt32()
        {
            return (uint)System.Runtime.InteropServices.Marshal.ReadInt32(this.address);
        }

        /// <summary>
        /// Four bytes reinterpreted as a float bit pattern, matching how SetValue stores a Single.
        /// </summary>
        public override float AsSingle()
        {
            int bits = System.Runtime.InteropServices.Marshal.ReadInt32(this.address);
            return System.BitConverter.ToSingle(System.BitConverter.GetBytes(bits), 0);
        }

        public override ushort AsUInt16()
        {
            return (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(this.address);
        }

        /// <summary>
        /// Reads 16 bits, the same width SetValue uses when writing a Char.
        /// </summary>
        public override char AsChar()
        {
            return (char)System.Runtime.InteropServices.Marshal.ReadInt16(this.address);
        }

        public override long AsInt64()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt64(this.address);
        }

        /// <summary>
        /// Neither argument is checked; the address must stay valid for as long as this value or
        /// any Unwrap copy is used.
        /// </summary>
        public PointerValue(System.IntPtr address, System.Type targetType)
        {
            this.address = address;
            this.targetType = targetType;
        }
    }
}
