/*
 * Three value kinds, Boolean, Integer and String, visible only inside this assembly.
 */
namespace Calmeria.Service.Configuration {
    internal enum ValueTypeEnum {
        Boolean,
        Integer,
        String
    }
}
