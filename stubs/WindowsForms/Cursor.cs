// Stand-in for System.Windows.Forms.Cursor and Cursors: DbProvider shows a wait cursor, which a
// desktop build had and a server has not. Mono's WinForms needs an X display for it, so here the
// cursor is only a value that nothing draws.
namespace System.Windows.Forms
{
    public class Cursor
    {
        public static Cursor Current { get; set; }
    }

    public static class Cursors
    {
        public static readonly Cursor Default = new Cursor();
        public static readonly Cursor WaitCursor = new Cursor();
    }
}
