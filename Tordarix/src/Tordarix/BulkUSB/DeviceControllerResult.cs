namespace Tordarix.BulkUSB
{
    /// <summary>
    /// Outcome of one DeviceControllerOperation; Result holds the value an operation returns.
    /// </summary>
    public class DeviceControllerResult
    {
        public bool Succeeded { get; set; }
        public ControllerOperation Operation { get; set; }
        public ModuleId Module { get; set; }
        public object Result { get; set; }
    }
}
