/*
 * Carries the filter values for a document grid query; the constructor sets each Guid to
 * Guid.Empty, openstep to 0 and each string to empty.
 */
using System;

namespace Zenriren.Project.DokWeb
{
	public class DokFilterClass
	{
		/// <summary>
		/// The setter discards its value, so cmd always reads get_grid_docs.
		/// </summary>
		public String cmd { get { return "get_grid_docs"; } set { } }
		public Guid catid { get; set; }
		public int openstep { get; set; }
		public Guid partnerid { get; set; }
		public String suche { get; set; }
		public Guid stepid { get; set; }
		public String datevon { get; set; }
		public String datebis { get; set; }

		public DokFilterClass()
		{
			catid = Guid.Empty;
			openstep = 0;
			partnerid = Guid.Empty;
			suche = "";
			stepid = Guid.Empty;
			datevon = "";
			datebis = "";
		}
	}

}
