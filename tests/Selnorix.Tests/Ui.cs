using System.Reflection;

namespace Selnorix.Tests
{
    /// <summary>
    /// Reaches the program's private fields and handlers, as the designer's events do.
    /// </summary>
    static class Ui
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Field<T>(object target, string name)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Flags);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new System.MissingFieldException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length == args.Length)
                        try { return m.Invoke(target, args); }
                        catch (TargetInvocationException e) { throw e.InnerException; }
            }
            throw new System.MissingMethodException(name);
        }
    }
}
