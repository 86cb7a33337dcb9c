/*
 * Holds three named ushort capability codes: port, flash and log.
 */
using System.Windows.Forms;

namespace MainNamespace {
	public class Capability {
		public const ushort COMPORT = 1;
		public const ushort PFLASH = 2;
		public const ushort LOG = 3;
	}

}
