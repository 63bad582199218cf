/*
 * Holds two string properties, Value and Name, with no logic.
 */
namespace ElveMex
{
    public class Mode
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }
}
