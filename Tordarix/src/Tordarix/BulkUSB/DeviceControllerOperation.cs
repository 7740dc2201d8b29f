/*
 * Mutable record tying an operation, a module and argument objects to a display description.
 */
namespace Tordarix.BulkUSB
{
    public class DeviceControllerOperation
    {
        public string Description;
        public ControllerOperation Operation;
        public ModuleId Module;
        public object[] Args;

        /// <summary>
        /// Displays as Description alone, which stays null until assigned.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
