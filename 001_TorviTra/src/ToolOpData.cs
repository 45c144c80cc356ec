namespace TorviTra {
    /// <summary>
    /// The base class for an instruction that contains data, which may be sent or received
    /// </summary>
    public class ToolOpData {

        protected PacketToolOp.Instructions _instruction;

        /// <summary>
        /// Construct a new instance
        /// </summary>
        /// <param name="instruction">The associated instruction</param>
        public ToolOpData(PacketToolOp.Instructions instruction) {
            _instruction = instruction;
        }

        /// <summary>
        /// The instruction type for these data
        /// </summary>
        public PacketToolOp.Instructions Instruction {
            get { return _instruction; }
        }

        public override string ToString() {
            return "";
        }

        /// <summary>
        /// Create an object from a string
        /// </summary>
        /// <param name="s"></param>
        public virtual void Parse(string s) {
        }

        /// <summary>
        /// Falls back to the wire text unless a class overrides it.
        /// </summary>
        public virtual string Description() {
            return ToString();
        }
    }
}
