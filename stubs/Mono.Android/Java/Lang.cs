// Stand-in for the Java.Lang types the head touches: a class handle (for a job's component) and char sequences.
using System;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        internal Type Type { get; }

        Class(Type type)
        {
            Type = type;
        }

        public static Class FromType(Type type) => new Class(type);
    }

    public interface ICharSequence
    {
    }

    public sealed class StringBuffer : Object, ICharSequence
    {
        readonly string text;

        public StringBuffer(string str)
        {
            text = str;
        }

        public override string ToString() => text;
    }
}
