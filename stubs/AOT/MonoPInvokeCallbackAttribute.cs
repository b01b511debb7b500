// Stand-in for Unity's AOT.MonoPInvokeCallbackAttribute: not Unity's code; marks a static method that native code calls back, holding the delegate type.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public Type DelegateType { get; }
        public MonoPInvokeCallbackAttribute(Type type) { DelegateType = type; }
    }
}
