/*
 * Implements the 64-bit integer and single-precision float values of the interpreter's evaluation
 * stack, as arithmetic, bitwise and comparison operators plus conversions to other primitive
 * types. Each static operator reads both operands through their own conversion methods and returns
 * a new value object, so the operands are left unchanged. The unsigned flag either re-reads
 * operands as ulong or, for floats, passes them through ToByRef first; the checkOverflow flag
 * chooses between throwing OverflowException and wrapping.
 */
using System;

public partial class MethodInterpreter {
    private sealed partial class Int64Value : Accessor {
        public static StackValue ShiftLeft(StackValue left, StackValue right) {
            long value = left.ToInt64();
            int count = right.ToInt32();
            // Masking keeps the shift count in 0..63, so a count of 65 shifts by 1.
            return new Int64Value(value << (count & 63));
        }

        public static StackValue BitwiseOr(StackValue left, StackValue right) {
            return new Int64Value(left.ToInt64() | right.ToInt64());
        }

        public override long ToInt64() {
            return longValue;
        }

        public static StackValue Negate(StackValue operand) {
            // Unchecked negation leaves long.MinValue as long.MinValue instead of throwing.
            return new Int64Value(unchecked(-operand.ToInt64()));
        }

        public override ushort ToUInt16() {
            return unchecked((ushort)longValue);
        }

        public static StackValue OnesComplement(StackValue operand) {
            return new Int64Value(~operand.ToInt64());
        }

        public override uint ToUInt32() {
            return unchecked((uint)longValue);
        }

        public override double ToDouble() {
            // Implicit conversion can round values beyond 2^53, such as 2^53 + 1.
            return longValue;
        }

        public override int ToInt32() {
            return unchecked((int)longValue);
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            long result;
            if (isUnsigned) {
                ulong x = left.ToUInt64();
                ulong y = right.ToUInt64();
                // In checked mode an unsigned 1 - 2 throws OverflowException; unchecked it wraps
                // to ulong.MaxValue, which is stored as -1.
                ulong difference = checkOverflow ? checked(x - y) : unchecked(x - y);
                result = unchecked((long)difference);
            }
            else {
                long x = left.ToInt64();
                long y = right.ToInt64();
                result = checkOverflow ? checked(x - y) : unchecked(x - y);
            }
            return new Int64Value(result);
        }

        public override StackValue ToByRef() {
            // Reinterprets the same 64 bits as unsigned, so -1 becomes 18446744073709551615.
            return new UInt64Value(unchecked((ulong)longValue));
        }

        public override UIntPtr ToNativeUInt() {
            long value;
            // On a 32-bit process only the low 32 bits survive, so 0x100000005 becomes 5.
            if (UIntPtr.Size != 4) {
                value = longValue;
            }
            else {
                value = unchecked((uint)longValue);
            }
            return new UIntPtr(unchecked((ulong)value));
        }

        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned) {
            if (isUnsigned) {
                ulong dividend = left.ToUInt64();
                ulong divisor = right.ToUInt64();
                // Operands are read as unsigned bits, so -7 here is 18446744073709551609; a zero
                // divisor throws DivideByZeroException.
                return new Int64Value(unchecked((long)(dividend % divisor)));
            }
            long signedDividend = left.ToInt64();
            long signedDivisor = right.ToInt64();
            // The result takes the dividend's sign: -7 % 3 gives -1.
            return new Int64Value(signedDividend % signedDivisor);
        }

        public override short ToInt16() {
            return unchecked((short)longValue);
        }

        public override sbyte ToSByte() {
            return unchecked((sbyte)longValue);
        }

        public override bool ToBoolean() {
            // Any nonzero value, negative included, is true.
            return longValue != 0L;
        }

        public override ulong ToUInt64() {
            return unchecked((ulong)longValue);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            long result;
            if (isUnsigned) {
                ulong x = left.ToUInt64();
                ulong y = right.ToUInt64();
                // Checked mode throws OverflowException when the full product does not fit in 64
                // bits.
                ulong product = checkOverflow ? checked(x * y) : unchecked(x * y);
                result = unchecked((long)product);
            }
            else {
                long x = left.ToInt64();
                long y = right.ToInt64();
                result = checkOverflow ? checked(x * y) : unchecked(x * y);
            }
            return new Int64Value(result);
        }

        public static StackValue BitwiseXor(StackValue left, StackValue right) {
            long x = left.ToInt64();
            long y = right.ToInt64();
            return new Int64Value(x ^ y);
        }

        // Result flags: 8 = equal, 32 = less, 1 = greater.
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned) {
            int result;
            if (isUnsigned) {
                ulong x = left.ToUInt64();
                ulong y = right.ToUInt64();
                if (x == y) {
                    result = 8;
                }
                else {
                    // Equality has already been ruled out, so x <= y here means strictly less.
                    result = x <= y ? 32 : 1;
                }
            }
            else {
                long x = left.ToInt64();
                long y = right.ToInt64();
                if (x == y) {
                    result = 8;
                }
                else {
                    result = x <= y ? 32 : 1;
                }
            }
            return new Int32Value(result);
        }

        public override float ToSingle() {
            // Implicit conversion to float keeps only 24 significant bits, so large values are
            // rounded.
            return longValue;
        }

        public Int64Value(long value) {
            longValue = value;
        }
    }

    private sealed partial class SingleValue : Accessor {
        private float singleValue;

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
            // For an Int64Value operand, ToByRef re-reads its bits as unsigned, so -1 is converted
            // as about 1.8e19 rather than -1.
            StackValue first = isUnsigned ? left.ToByRef() : left;
            float x = first.ToSingle();
            StackValue second = isUnsigned ? right.ToByRef() : right;
            float y = second.ToSingle();
            return new SingleValue(x - y);
        }

        // Result flags: 8 = equal, 32 = less or unordered, 1 = greater.
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned) {
            StackValue first = isUnsigned ? left.ToByRef() : left;
            float x = first.ToSingle();
            StackValue second = isUnsigned ? right.ToByRef() : right;
            float y = second.ToSingle();
            int result;
            if (x == y) {
                result = 8;
            }
            else if (x > y) {
                result = 1;
            }
            else {
                // A NaN operand fails both the equality and greater-than tests and so lands here.
                result = 32;
            }
            return new Int32Value(result);
        }

        public override UIntPtr ToNativeUInt() {
            ulong value;
            if (IntPtr.Size != 4) {
                // Conversion truncates toward zero, so 3.7 becomes 3.
                value = unchecked((ulong)singleValue);
            }
            else {
                value = unchecked((uint)singleValue);
            }
            return new UIntPtr(value);
        }

        public override StackValue Clone() {
            // Returns a separate instance so a later SetValue on the copy leaves the original
            // unchanged.
            return new SingleValue(singleValue);
        }

        public override sbyte ToSByte() {
            return unchecked((sbyte)singleValue);
        }

        public override long ToInt64() {
            return unchecked((long)singleValue);
        }

        public override IntPtr ToNativeInt() {
            long value;
            if (IntPtr.Size != 4) {
                value = unchecked((long)singleValue);
            }
            else {
                value = unchecked((int)singleValue);
            }
            return new IntPtr(value);
        }

        public override byte ToByte() {
            return unchecked((byte)singleValue);
        }

        public override void SetValue(object value) {
            // Convert.ToSingle takes any IConvertible input, and returns 0 for null.
            singleValue = Convert.ToSingle(value);
        }
    }
}
