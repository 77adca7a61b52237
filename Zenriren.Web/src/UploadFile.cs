/*
 * Holds an uploaded file's name, content type and bytes. ToString joins them with commas, putting
 * a marker in place of each missing part and showing the size through Func.HumanReadable.
 */
namespace Zenriren.Web {
	public class UploadFile {
		public UploadFile() { }
		public UploadFile(byte[] _content) {
			Content = _content;
		}
		public string FileName {
			get;
			set;
		}
		public string ContentType {
			get;
			set;
		}
		public byte[] Content {
			get;
			set;
		}
		public string ToString() {
			return
				"" +
				(string.IsNullOrEmpty(FileName) ? "#noFilename" : FileName) + ", "
				+
				(string.IsNullOrEmpty(ContentType) ? "#noContentType" : ContentType) + ", "
				+
				(Content == null ? "#noContent#" : Zenriren.Basic.Func.HumanReadable(Content.Length))
				;
		}
	}
}
