// Part of the stand-in for Visual Studio, the program that loads add-ins: small plain classes get
// the large interop interfaces of EnvDTE and CommandBars through Castle DynamicProxy, which forwards
// each call to the plain member of the same name. A member that the project does not call is absent
// and throws NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;

namespace VisualStudio
{
    public abstract class StandIn
    {
        static readonly ProxyGenerator generator = new ProxyGenerator();
        static readonly ConditionalWeakTable<StandIn, object> proxies = new ConditionalWeakTable<StandIn, object>();
        static readonly ConditionalWeakTable<object, StandIn> targets = new ConditionalWeakTable<object, StandIn>();
        readonly Type[] interfaces;

        protected StandIn(params Type[] interfaces)
        {
            this.interfaces = interfaces;
        }

        public string Name { get; set; }

        // One proxy a plain object, so that the same item compares equal to itself.
        public T As<T>()
        {
            return (T)proxies.GetValue(this, target =>
            {
                var proxy = generator.CreateInterfaceProxyWithoutTarget(interfaces[0], interfaces.Skip(1).ToArray(), new Forwarder(target));
                targets.Add(proxy, target);
                return proxy;
            });
        }

        sealed class Forwarder : IInterceptor
        {
            readonly StandIn target;

            public Forwarder(StandIn target)
            {
                this.target = target;
            }

            public void Intercept(IInvocation invocation)
            {
                var name = invocation.Method.Name;
                var arguments = invocation.Arguments.Select(a => { StandIn plain; return a != null && targets.TryGetValue(a, out plain) ? plain : a; }).ToArray();
                var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arguments.Length);
                if (method == null)
                    throw new NotImplementedException(invocation.Method.DeclaringType.Name + "." + name + " is not in the Visual Studio stand-in.");
                try
                {
                    invocation.ReturnValue = Outward(method.Invoke(target, arguments));
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            static object Outward(object value)
            {
                var plain = value as StandIn;
                if (plain != null)
                    return plain.As<object>();
                var enumerator = value as IEnumerator;
                return enumerator == null ? value : Enumerate(enumerator).GetEnumerator();
            }

            static IEnumerable<object> Enumerate(IEnumerator enumerator)
            {
                while (enumerator.MoveNext())
                    yield return Outward(enumerator.Current);
            }
        }
    }

    // A collection of Visual Studio: enumerable, and indexed from 1 or by name.
    public class Items<T> : StandIn, IEnumerable where T : StandIn
    {
        public Items(Type type) : base(type)
        {
        }

        public List<T> List { get; } = new List<T>();

        public T this[object index] => index is string ? List.First(i => i.Name == (string)index) : List[(int)index - 1];

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }
}
