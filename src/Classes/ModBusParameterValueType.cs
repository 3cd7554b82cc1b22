/*
 * Names the four ways a parameter's registers can be read as a value.
 */
namespace SMLogger.Classes
{
    public enum ModBusParameterValueType { Float, Int, Long, DateTime }
}
