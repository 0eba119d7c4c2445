/*
 * Four states a component can report, from installed to missing.
 */
namespace SmartStartInterfaces
{
    public enum ComponentStatus
    {
        V3_RECOMMENDED,
        INSTALLED,
        COMPONENT_OUT_OF_DATE,
        COMPONENT_MISSING
    }
}
