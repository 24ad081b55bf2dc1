/*
 * Pairs a task's type with its task instance; the class has no behaviour of its own.
 */
using System;

namespace WDADesktopService.WDATasks
{
    public class WDATaskInformation
    {
        public Type WdaTaskType;

        public WDATask WdaTask;
    }
}
