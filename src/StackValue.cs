using System;
using System.Reflection;

public partial class ComputedValueHost
{
    private abstract class StackValue
    {
        private int tag;

        public int GetTag()
        {
            return tag;
        }

        public void SetTag(int value)
        {
            // The tag holds the flags of an operation, such as 8 for an unsigned operand.
            tag = value;
        }

        public abstract StackValue Clone();

        // A kind of value that a conversion does not apply to throws, as a failed cast would.
        public virtual int ToInt32()
        {
            throw new InvalidCastException();
        }

        public virtual long ToInt64()
        {
            throw new InvalidCastException();
        }

        public virtual ulong ToUInt64()
        {
            throw new InvalidCastException();
        }

        public virtual uint ToUInt32()
        {
            throw new InvalidCastException();
        }

        public virtual short ToInt16()
        {
            throw new InvalidCastException();
        }

        public virtual ushort ToUInt16()
        {
            throw new InvalidCastException();
        }

        public virtual byte ToByte()
        {
            throw new InvalidCastException();
        }

        public virtual IntPtr ToIntPtr()
        {
            throw new InvalidCastException();
        }

        public virtual float ToSingle()
        {
            throw new InvalidCastException();
        }

        public virtual double ToDouble()
        {
            throw new InvalidCastException();
        }

        public virtual bool ToBoolean()
        {
            throw new InvalidCastException();
        }

        // A value that refers to no storage, such as a number, has no object to read or write.
        public virtual object ReadObject()
        {
            throw new NotSupportedException();
        }

        public virtual void WriteObject(object value)
        {
            throw new NotSupportedException();
        }

        public virtual Type GetValueType()
        {
            throw new NotSupportedException();
        }

        public virtual object ReadField(FieldInfo field)
        {
            throw new NotSupportedException();
        }

        public virtual void WriteField(FieldInfo field, object value)
        {
            throw new NotSupportedException();
        }
    }

    private abstract class NumericValue : StackValue
    {
        protected long Number { get; set; }

        public override int ToInt32()
        {
            // Only the low 32 bits are kept, so 2^32 + 5 becomes 5.
            return (int)Number;
        }
    }

    private sealed class Int32Value : NumericValue
    {
        public override StackValue Clone()
        {
            Int32Value copy = new Int32Value((int)Number);
            copy.SetTag(GetTag());
            return copy;
        }

        public Int32Value(int value)
        {
            Number = value;
        }
    }

    private abstract class AccessorBase : StackValue
    {
        public override object ReadField(FieldInfo field)
        {
            return field.GetValue(ReadObject());
        }

        public override void WriteField(FieldInfo field, object value)
        {
            // A struct comes back boxed, so the field is set on the box and the box is written
            // back; setting X of a point in an array element changes the element itself.
            object target = ReadObject();
            field.SetValue(target, value);
            WriteObject(target);
        }
    }

    private sealed class ExceptionScope
    {
        private byte kind;

        private int start, end;

        public ExceptionScope(byte kind, int start, int end)
        {
            this.kind = kind;
            this.start = start;
            this.end = end;
        }
    }
}
