/*
 * Provides a program entry point whose Main returns immediately, doing nothing.
 */
using System.Diagnostics.CodeAnalysis;

namespace ShowBatteryLowToastNotification
{
    /// <summary>
    /// Coverage tools leave this class out of coverage results.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
