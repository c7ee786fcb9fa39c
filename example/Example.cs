/*
 * Parses two integers from the command line and prints their sum, unsigned difference, quotient
 * and compare flags. It uses IntValue operands and operations when both fit in an int, and
 * Int64Value ones otherwise. One flag picks both the operands and the delegates, so each operation
 * receives values of its own width.
 */
using System;

public partial class Arithmetic
{
    /// <summary>
    /// Prints what the stack values compute for two integers: IntValue when both fit in an int,
    /// Int64Value otherwise.
    /// </summary>
    public static int Main(string[] args)
    {
        long left;
        long right;
        if (args.Length != 2 || !long.TryParse(args[0], out left) || !long.TryParse(args[1], out right))
        {
            Console.WriteLine("usage: dotnet run --project example -- <integer> <integer>");
            return 2;
        }
        // A cast round trip tests the int range: 3000000000 casts to -1294967296, which differs,
        // so both stay long.
        bool small = left == (int)left && right == (int)right;
        StackValue x = small ? new IntValue((int)left) : new Int64Value(left);
        StackValue y = small ? new IntValue((int)right) : new Int64Value(right);
        Func<StackValue, StackValue, bool, bool, StackValue> add = small ? IntValue.Add : Int64Value.Add;
        Func<StackValue, StackValue, bool, bool, StackValue> subtract = small ? IntValue.Subtract : Int64Value.Subtract;
        Func<StackValue, StackValue, bool, StackValue> divide = small ? IntValue.Divide : Int64Value.Divide;
        Func<StackValue, StackValue, bool, StackValue> compare = small ? IntValue.Compare : Int64Value.Compare;
        Console.WriteLine("values: " + x.GetValueType().Name);
        Console.WriteLine("sum: " + add(x, y, false, false).GetValue());
        // With the unsigned flag, 3 and 5 give the bits of -2, which Resolve reads as 4294967294.
        Console.WriteLine("unsigned difference: " + subtract(x, y, false, true).Resolve().GetValue());
        try
        {
            Console.WriteLine("quotient: " + divide(x, y, false).GetValue());
        }
        catch (ArithmeticException e)
        {
            Console.WriteLine("quotient: " + e.Message);
        }
        Console.WriteLine("compare flags (16 equal, 1 less, 2 greater): signed " + compare(x, y, false).GetValue()
            + ", unsigned " + compare(x, y, true).GetValue());
        return 0;
    }
}
