// Stand-in for the ChangeTracking library: AsTrackable wraps an object in a proxy of its own class
// (Castle DynamicProxy) that forwards every virtual property to it, keeps the first value of each
// changed property until AcceptChanges, and raises PropertyChanged on each set.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Castle.DynamicProxy;

namespace ChangeTracking
{
    public static class Core
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// In this stub, status, makeComplexPropertiesTrackable and
        /// makeCollectionPropertiesTrackable are ignored. The proxy always starts unchanged, and
        /// nested objects and collections are not wrapped. ChangeTracking honours the status and,
        /// by default, also tracks complex and collection properties.
        /// </summary>
        public static T AsTrackable<T>(this T target, ChangeStatus status = ChangeStatus.Unchanged,
            bool makeComplexPropertiesTrackable = true, bool makeCollectionPropertiesTrackable = true) where T : class
        {
            if (target is IChangeTrackable<T>)
            {
                return target;
            }
            var tracker = new Tracker<T>(target);
            return (T)Generator.CreateClassProxyWithTarget(typeof(T),
                new[] { typeof(IChangeTrackable<T>), typeof(IChangeTracking), typeof(INotifyPropertyChanged) },
                target, tracker);
        }

        public static IChangeTrackable<T> CastToIChangeTrackable<T>(this T target) where T : class
        {
            return (IChangeTrackable<T>)target;
        }

        private class Tracker<T> : IInterceptor where T : class
        {
            private readonly T _Target;
            private readonly Dictionary<string, object> _Originals = new Dictionary<string, object>();
            private PropertyChangedEventHandler _PropertyChanged;

            public Tracker(T target)
            {
                _Target = target;
            }

            public void Intercept(IInvocation invocation)
            {
                MethodInfo method = invocation.Method;
                if (method.DeclaringType.IsInterface && !method.DeclaringType.IsAssignableFrom(typeof(T)))
                {
                    invocation.ReturnValue = Answer(invocation);
                    return;
                }
                if (method.IsSpecialName && method.Name.StartsWith("set_") && invocation.Arguments.Length == 1)
                {
                    string name = method.Name.Substring(4);
                    PropertyInfo property = typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    object before = property != null && property.CanRead ? property.GetValue(_Target, null) : null;
                    invocation.Proceed();
                    object after = property != null && property.CanRead ? property.GetValue(_Target, null) : invocation.Arguments[0];
                    if (!Equals(before, after))
                    {
                        if (!_Originals.ContainsKey(name))
                        {
                            _Originals[name] = before;
                        }
                        else if (Equals(_Originals[name], after))
                        {
                            _Originals.Remove(name);
                        }
                    }
                    _PropertyChanged?.Invoke(invocation.Proxy, new PropertyChangedEventArgs(name));
                    return;
                }
                invocation.Proceed();
            }

            private object Answer(IInvocation invocation)
            {
                switch (invocation.Method.Name)
                {
                    case "add_PropertyChanged":
                        _PropertyChanged += (PropertyChangedEventHandler)invocation.Arguments[0];
                        return null;
                    case "remove_PropertyChanged":
                        _PropertyChanged -= (PropertyChangedEventHandler)invocation.Arguments[0];
                        return null;
                    case "get_IsChanged":
                        return _Originals.Count > 0;
                    case "AcceptChanges":
                        _Originals.Clear();
                        return null;
                    case "GetOriginalValue":
                        {
                            string name = (string)invocation.Arguments[0];
                            if (_Originals.TryGetValue(name, out object value))
                            {
                                return value;
                            }
                            return typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance).GetValue(_Target, null);
                        }
                }
                throw new NotSupportedException(invocation.Method.Name);
            }
        }
    }
}
