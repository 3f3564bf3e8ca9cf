// Stand-in for the Office interop assemblies: Word, Excel and PowerPoint are host programs that are not
// rebuilt. Only the members the Sidekick calls are here, with no behaviour: opening hands back a
// document for the path, and nothing is shown, saved, closed or quit.
using System.IO;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public interface _Application
    {
        void Quit(object SaveChanges, object OriginalFormat, object RouteDocument);
    }

    public class Application : _Application
    {
        public bool Visible { get; set; }
        public Documents Documents { get; } = new Documents();
        /// <summary>
        /// Nothing here ever raises this event, unlike Word, which raises it before a document
        /// closes. The same holds for the Excel and PowerPoint close events.
        /// </summary>
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public void Quit(object SaveChanges, object OriginalFormat, object RouteDocument) { }
    }

    public class Documents
    {
        /// <summary>
        /// No file is read and a missing path does not throw, unlike Word's Open. Excel and
        /// PowerPoint behave the same way here.
        /// </summary>
        public Document Open(string FileName) => new Document { FullName = FileName };
    }

    public interface _Document
    {
        void Close(object SaveChanges, object OriginalFormat, object RouteDocument);
    }

    public class Document : _Document
    {
        public string FullName { get; set; }
        public string Name => Path.GetFileName(FullName);
        /// <summary>
        /// Saved stays true unless a caller sets it, since no edit ever clears it here.
        /// </summary>
        public bool Saved { get; set; } = true;
        public void Save() { }
        public void Close(object SaveChanges, object OriginalFormat, object RouteDocument) { }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public class Application
    {
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename) => new Workbook { FullName = Filename };
    }

    public class Workbook
    {
        public string FullName { get; set; }
        public string Name => Path.GetFileName(FullName);
        public bool Saved { get; set; } = true;
        public void Save() { }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public delegate void EApplication_PresentationBeforeCloseEventHandler(Presentation Pres, ref bool Cancel);

    public class Application
    {
        public MsoTriState Visible { get; set; }
        public Presentations Presentations { get; } = new Presentations();
        public event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;
        public void Quit() { }
    }

    public class Presentations
    {
        public Presentation Open(string FileName) => new Presentation { FullName = FileName };
    }

    public class Presentation
    {
        public string FullName { get; set; }
        public string Name => Path.GetFileName(FullName);
        public MsoTriState Saved { get; set; } = MsoTriState.msoTrue;
        public void Save() { }
    }
}
