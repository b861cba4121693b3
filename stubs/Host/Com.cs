// Stand-in for the host program: its COM helpers. This machine has no running COM programs.
using System;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        public static object GetActiveObject(string progId) =>
            throw new COMException($"Operation unavailable: no running '{progId}'", MK_E_UNAVAILABLE);
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsReflectionDynamic(this object target) => new ReflectionDynamicWrapper(target);

        private sealed class ReflectionDynamicWrapper : DynamicObject
        {
            private readonly object target;

            public ReflectionDynamicWrapper(object target) => this.target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = Unwrap(target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty | BindingFlags.GetField, null, target, null));
                return true;
            }

            public override bool TrySetMember(SetMemberBinder binder, object value)
            {
                target.GetType().InvokeMember(binder.Name, BindingFlags.SetProperty, null, target, new[] { value });
                return true;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                result = Unwrap(target.GetType().InvokeMember(binder.Name, BindingFlags.InvokeMethod, null, target, args));
                return true;
            }

            private static object Unwrap(object value) => value is ReflectionDynamicWrapper wrapper ? wrapper.target : value;
        }
    }
}
