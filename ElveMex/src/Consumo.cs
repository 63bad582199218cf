/*
 * Holds two integer properties, f1 and f23, and has no behaviour.
 */
namespace ElveMex
{
    public class Consumo
    {
        public int f1 { get; set; }
        public int f23 { get; set; }      

    }
}
