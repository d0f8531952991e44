/*
 * Pairs a Name string with a Guid Value as one option.
 */
namespace PELTELOR.ElreVia.MemoryTools.View
{
    using System;
    
    internal class ApplicationOption
    {
		#region Properties

		public string Name {
            get;
            set;
        }

        public Guid Value {
            get;
            set;
        }

		#endregion
	}
}
