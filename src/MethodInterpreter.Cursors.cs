/*
 * Provides stack-value accessors over enums, raw memory and cursor-typed fields, plus cursor
 * objects that the interpreter drives through an integer get/set interface. EnumAccessor keeps an
 * enum together with an integer stack value built from it and forwards most conversions to that
 * value. PointerAccessor reads unmanaged memory each time it is asked for a value.
 * CursorFieldAccessor reaches a Cursor stored in a field, and its SetValue and ToObject calls
 * become the cursor's SetValue and GetValue. ArgumentTable groups token positions into Regions
 * kept in sorted order, and ValueStack reserves null slots and trims back to a limit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class MethodInterpreter
{
    private sealed partial class EnumAccessor : Accessor
    {
        /// <summary>
        /// Signed types of 32 bits or fewer widen to Int32Value, and unsigned ones are
        /// reinterpreted, so a UInt32 enum holding 4294967295 becomes Int32Value(-1); 64-bit types
        /// go to Int64Value in the same way, and any other type code throws.
        /// </summary>
        private static StackValue WrapEnum(Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Int32Value(Convert.ToInt32(value));
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Int32Value((int)Convert.ToUInt32(value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64(value));
                case TypeCode.UInt64:
                    return new Int64Value((long)Convert.ToUInt64(value));
                default:
                    throw new InvalidOperationException();
            }
        }

        public override StackValue ToByRef()
        {
            return inner.ToByRef();
        }

        public override StackValue Clone()
        {
            return new EnumAccessor(enumValue);
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override UIntPtr AsNativeUInt()
        {
            // With 4-byte pointers only the 32-bit value is used, so the result fits a native
            // unsigned integer on that platform.
            ulong value;
            if (IntPtr.Size != 4)
                value = ToUInt64();
            else
                value = ToUInt32();
            return new UIntPtr(value);
        }

        public override object ConvertTo(Type type, bool isUnsigned)
        {
            return inner.ConvertTo(type, isUnsigned);
        }

        public override Type ToSystemType()
        {
            return enumValue.GetType();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override void SetValue(object value)
        {
            // A non-enum value fails at the cast, and rebuilding the wrapped value keeps it
            // matched to the new enum.
            if (value == null)
                throw new ArgumentException();
            enumValue = (Enum)value;
            inner = WrapEnum(enumValue);
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }

        public EnumAccessor(Enum value)
        {
            if (value == null)
                throw new ArgumentException();
            enumValue = value;
            inner = WrapEnum(enumValue);
        }
    }

    /// <summary>
    /// Every read goes to the memory at the pointer at call time, and a clone shares that pointer,
    /// so clones see the same memory.
    /// </summary>
    private sealed class PointerAccessor : AccessorBase
    {
        private Type valueType;
        private IntPtr pointer;

        public override UIntPtr AsNativeUInt()
        {
            long value;
            // On 32-bit platforms the uint cast zero-extends the four bytes, while AsNativeInt
            // below sign-extends them.
            if (IntPtr.Size != 4)
                value = Marshal.ReadInt64(pointer);
            else
                value = (uint)Marshal.ReadInt32(pointer);
            return new UIntPtr((ulong)value);
        }

        public override byte ToByte()
        {
            return Marshal.ReadByte(pointer);
        }

        public override object ToObject()
        {
            // Marshal.PtrToStructure copies the bytes into a new boxed value, so later changes to
            // the memory do not reach the returned object.
            if (!valueType.IsValueType)
                throw new InvalidOperationException();
            return Marshal.PtrToStructure(pointer, valueType);
        }

        public override StackValue Clone()
        {
            return new PointerAccessor(pointer, valueType);
        }

        public override double ToDouble()
        {
            // The eight bytes are taken as an Int64 and reinterpreted bit for bit as a double,
            // with no numeric conversion.
            long bits = Marshal.ReadInt64(pointer);
            return BitConverter.ToDouble(BitConverter.GetBytes(bits), 0);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)Marshal.ReadByte(pointer);
        }

        public override IntPtr AsNativeInt()
        {
            long value;
            if (IntPtr.Size == 4)
                value = Marshal.ReadInt32(pointer);
            else
                value = Marshal.ReadInt64(pointer);
            return new IntPtr(value);
        }
    }

    private sealed partial class Buffer
    {
        /// <summary>
        /// A token's kind together with the line and column where it was recorded.
        /// </summary>
        private int line;
        private int column;
        private byte kind;

        public int Column()
        {
            return column;
        }

        public byte Kind()
        {
            return kind;
        }

        public int Line()
        {
            return line;
        }
    }

    private sealed partial class Region
    {
        private List<Buffer> tokens;
        private int primary;
        private int secondary;

        public List<Buffer> Tokens()
        {
            return tokens;
        }

        public int Primary()
        {
            return primary;
        }

        public int Secondary()
        {
            return secondary;
        }

        public void AddToken(byte kind, int line, int column)
        {
            tokens.Add(new Buffer(kind, line, column));
        }

        /// <summary>
        /// Orders by ascending secondary key, then by descending primary key, and a null counts as
        /// smaller. For example, (secondary 1, primary 5) sorts before (1, 2).
        /// </summary>
        public int CompareWith(Region other)
        {
            if (other == null)
                return 1;
            int result = secondary.CompareTo(other.Secondary());
            if (result == 0)
                result = other.Primary().CompareTo(primary);
            return result;
        }
    }

    private sealed class CursorFieldAccessor : AccessorBase
    {
        private object target;
        private FieldInfo field;

        public override StackValue Clone()
        {
            return new CursorFieldAccessor(field, target);
        }

        public override void SetValue(object value)
        {
            // The field is read on every call, so a Cursor placed in the field later is the one
            // that receives the value.
            Cursor cursor = (Cursor)field.GetValue(target);
            // The boxed value must be an int, or the unboxing cast throws.
            cursor.SetValue((int)value);
        }

        public override object ToObject()
        {
            Cursor cursor = (Cursor)field.GetValue(target);
            return cursor.GetValue();
        }

        public CursorFieldAccessor(FieldInfo field, object target)
        {
            this.field = field;
            this.target = target;
        }
    }

    private sealed class ArgumentTable : Cursor
    {
        private Stack<int> indexStack;
        private List<Region> groups;

        /// <summary>
        /// Pushes the index of each group whose secondary key matches, in list order, so Pop
        /// returns the last matching group first, which is the one with the lowest primary key.
        /// </summary>
        public override void SetValue(int value)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].Secondary() == value)
                    indexStack.Push(i);
            }
        }

        public Region Top()
        {
            return groups[indexStack.Peek()];
        }

        public override int GetValue()
        {
            // Always 0.
            return 0;
        }

        public int Depth()
        {
            return indexStack.Count;
        }

        public Region Pop()
        {
            return groups[indexStack.Pop()];
        }

        /// <summary>
        /// Adds the token to the Region with both keys, creating one if none exists. A new Region
        /// goes before the first group it compares below, which keeps the list sorted. For example,
        /// inserting (1, 3) into (1, 5), (1, 2), (3, 0) places it before (1, 2).
        /// </summary>
        public void RecordToken(int secondaryKey, int primaryKey, byte kind, int line, int column)
        {
            Region region = null;
            for (int i = 0; i < groups.Count; i++)
            {
                Region candidate = groups[i];
                if (candidate.Secondary() == secondaryKey && candidate.Primary() == primaryKey)
                {
                    region = candidate;
                    break;
                }
            }
            if (region == null)
            {
                bool inserted = false;
                region = new Region(secondaryKey, primaryKey);
                for (int i = 0; i < groups.Count; i++)
                {
                    if (region.CompareWith(groups[i]) < 0)
                    {
                        groups.Insert(i, region);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                    groups.Add(region);
            }
            region.AddToken(kind, line, column);
        }
    }

    private sealed partial class ValueStack : Cursor
    {
        private int limit;
        private List<StackValue> accessors;

        public StackValue Replace(int index, StackValue value)
        {
            if (index < 0)
                index = index + (accessors.Count - 1);
            accessors[index] = value;
            return value;
        }

        public void Append(StackValue value)
        {
            // Values are stored after ToTypedValue converts them, not as passed in.
            accessors.Add(value.ToTypedValue());
        }

        /// <summary>
        /// Puts count null slots at the front and records count as the limit, so the reserved slots
        /// occupy indices 0 to count - 1.
        /// </summary>
        public override void SetValue(int count)
        {
            limit = count;
            for (int i = 0; i < limit; i++)
                accessors.Insert(0, null);
        }

        public void TrimToLimit()
        {
            // Removes everything past the first limit entries, so values appended after SetValue
            // are dropped.
            while (accessors.Count > limit)
                accessors.RemoveAt(limit);
        }

        public StackValue RemoveLast()
        {
            // Throws when the list is empty.
            int index = accessors.Count - 1;
            StackValue value = accessors[index];
            accessors.RemoveAt(index);
            return value;
        }
    }
}
