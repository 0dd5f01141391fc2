/*
 * Stores one named variable as a pair of strings. The BinaryReader constructor reads fields in the
 * same order Save writes them.
 */
namespace Chasm.Gameplay.OverWorld
{
    using System.IO;

    public class OWVariable
    {
		public string Variable { get; set;}
		public string Value { get; set;}		

        public void Save(BinaryWriter writer)
        {
            writer.Write(Variable);
            writer.Write(Value);            
        }

        public OWVariable()
        {
            
        }

        public OWVariable(BinaryReader reader)
        {
            Variable = reader.ReadString();
            Value = reader.ReadString();
        }

        /// <summary>
        /// Formats as "name=value", for example "gate=open".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}", Variable, Value);
        }
    }
}
