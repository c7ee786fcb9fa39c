using System;
using System.Reflection;

public partial class Arithmetic
{
    private abstract class StackValue
    {
        public abstract object GetValue();

        public abstract void SetValue(object value);

        /// <summary>
        /// A separate copy of the value, so a later SetValue on either one leaves the other
        /// unchanged.
        /// </summary>
        public abstract StackValue Unwrap();

        /// <summary>
        /// The value as the stack holds it for arithmetic: values narrower than int are widened.
        /// </summary>
        public abstract VariantBase GetDescriptor();

        /// <summary>
        /// The numeric readings below go through Convert on GetValue, so a value that does not
        /// override them reads as what it holds: a uint of 4294967295 stays 4294967295.
        /// </summary>
        public virtual sbyte AsSByte()
        {
            return Convert.ToSByte(GetValue());
        }

        public virtual byte AsByte()
        {
            return Convert.ToByte(GetValue());
        }

        public virtual short AsInt16()
        {
            return Convert.ToInt16(GetValue());
        }

        public virtual ushort AsUInt16()
        {
            return Convert.ToUInt16(GetValue());
        }

        public virtual int AsInt32()
        {
            return Convert.ToInt32(GetValue());
        }

        public virtual uint AsUInt32()
        {
            return Convert.ToUInt32(GetValue());
        }

        public virtual long AsInt64()
        {
            return Convert.ToInt64(GetValue());
        }

        public virtual ulong AsUInt64()
        {
            return Convert.ToUInt64(GetValue());
        }

        public virtual char AsChar()
        {
            return Convert.ToChar(GetValue());
        }

        public virtual float AsSingle()
        {
            return Convert.ToSingle(GetValue());
        }

        public virtual double AsDouble()
        {
            return Convert.ToDouble(GetValue());
        }

        public virtual bool ToBoolean()
        {
            return Convert.ToBoolean(GetValue());
        }

        /// <summary>
        /// Only values that have a native-int or pointer form override these four.
        /// </summary>
        public virtual IntPtr AsIntPtr()
        {
            throw new InvalidOperationException();
        }

        public virtual UIntPtr AsUIntPtr()
        {
            throw new InvalidOperationException();
        }

        public virtual unsafe void* ToPointer()
        {
            throw new InvalidOperationException();
        }

        public virtual object ConvertTo(Type targetType, bool isUnsigned)
        {
            throw new InvalidOperationException();
        }

        public virtual Type GetValueType()
        {
            return typeof(object);
        }

        public virtual TypeCode GetTypeCode()
        {
            return Type.GetTypeCode(GetValueType());
        }

        public virtual void SetFieldValue(FieldInfo field, object value)
        {
            field.SetValue(GetValue(), value);
        }

        public virtual bool IsNull()
        {
            return false;
        }

        /// <summary>
        /// Values that have an unsigned reading of the same bits return it; all others return
        /// themselves.
        /// </summary>
        public virtual StackValue Resolve()
        {
            return this;
        }
    }

    private abstract class VariantBase : StackValue
    {
        public override VariantBase GetDescriptor()
        {
            return this;
        }
    }
}
