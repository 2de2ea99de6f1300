/*
 * Test format choice, where Standard is the default zero value.
 */
namespace AltaRo.Framework.Enums {
    public enum ETestFormat {
        Standard,
        Template
    }
}
