using System;
using System.Linq;
using System.Reflection;
using PluginsContract;

namespace HarmonyExample
{
    /// <summary>
    /// Calls one IContractInterface method of CContractInterface, as a COM caller would: the
    /// arguments fill its value parameters in order, and what it returns and every ref output are
    /// printed.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // The length test keeps args[0] from throwing when no argument is given; with
            // overloads, the first method of that name is used.
            MethodInfo method = typeof(IContractInterface).GetMethods().FirstOrDefault(m => args.Length > 0 && m.Name == args[0]);
            if (method == null)
            {
                Console.Error.WriteLine("HarmonyExample <method> [arguments]: " + string.Join(", ", typeof(IContractInterface).GetMethods().Select(m => m.Name)));
                return 1;
            }

            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            // Starts at 1 because args[0] holds the method name.
            int next = 1;
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (parameters[i].ParameterType.IsByRef)
                {
                    // A string has no parameterless constructor, so Activator.CreateInstance
                    // cannot make one; ref strings start as "".
                    values[i] = type == typeof(string) ? "" : Activator.CreateInstance(type);
                }
                else
                {
                    // Too few arguments throw IndexOutOfRangeException, and the conversion follows
                    // the current culture.
                    values[i] = Convert.ChangeType(args[next++], type);
                }
            }

            // Invoke writes the ref results back into values, which is where they are printed
            // from.
            object result = method.Invoke(new CContractInterface(), values);
            Console.WriteLine("returns: " + result);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    Console.WriteLine(parameters[i].Name + ": " + values[i]);
                }
            }
            return 0;
        }
    }
}
