// Stand-in for the desktop sticky-note program that a bubble hands its note to: SNBCoordinator
// loads this assembly by reflection and calls CreateNewStickyNote. The program itself is not here;
// this stand-in keeps each note it is given, where a program or a test can read it.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Microsoft.StickyNotes
{
    public sealed class StickyNoteCoordinator
    {
        public static readonly StickyNoteCoordinator Coordinator = new StickyNoteCoordinator();

        private readonly List<CreateNewStickyNoteArgs> _notes = new List<CreateNewStickyNoteArgs>();

        private StickyNoteCoordinator()
        {
        }

        /// <summary>
        /// The notes created so far, oldest first.
        /// </summary>
        public IList<CreateNewStickyNoteArgs> Notes
        {
            get { return _notes; }
        }

        public void CreateNewStickyNote(CreateNewStickyNoteArgs args)
        {
            _notes.Add(args);
        }
    }

    /// <summary>
    /// A note for the desktop program to create.
    /// </summary>
    public sealed class CreateNewStickyNoteArgs
    {
        public string Text { get; set; }

        public ImageData Background { get; set; }

        public string Base64Ink { get; set; }

        public DateTime CreationTime { get; set; }

        public string Caption { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public Color Color { get; set; }
    }
}
