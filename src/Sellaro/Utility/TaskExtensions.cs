using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Sellaro.Utility
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Awaits the task without coming back to the caller's context.
        /// </summary>
        public static ConfiguredTaskAwaitable AnyContext(this Task task)
        {
            return task.ConfigureAwait(false);
        }
    }
}
