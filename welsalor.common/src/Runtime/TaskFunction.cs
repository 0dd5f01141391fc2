/*
 * Delegate shapes for a parameterless task body and for a completion callback that receives the
 * Task and an Exception.
 */
using System;
using System.Threading.Tasks;

namespace welsalor.common.Runtime
{
    public delegate void TaskComplete(Task task, Exception error);

    public delegate void TaskFunction();
}
