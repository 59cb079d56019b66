using System;

public partial class ComputedValueHost
{
    private static void Main()
    {
        // Adds 40 and 2, then compares 2 against 40: the flags 2 say that it is less.
        StackValue sum = Int64Value.Add(new Int64Value(40), new Int64Value(2));
        Console.WriteLine("40 + 2 = " + sum.ToInt64() + ", tag " + sum.GetTag());
        StackValue flags = Int64Value.CompareValues(new Int64Value(2), new Int64Value(40));
        Console.WriteLine("compare 2 with 40: flags " + flags.ToInt32());

        // Writes a long through a reference to the element 1 of an int[], which converts it.
        int[] numbers = new int[3];
        StackValue reference = new ForwardingValue(new ArrayElement(numbers, 1));
        reference.WriteObject(sum.ToInt64());
        Console.WriteLine("numbers[1] = " + numbers[1] + ", read back " + reference.ReadObject());
    }
}
