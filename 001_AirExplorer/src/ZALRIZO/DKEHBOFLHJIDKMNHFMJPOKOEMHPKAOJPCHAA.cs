/*
 * A ListView that draws double-buffered, takes the explorer visual theme when laid out, and
 * re-sends its focus-rectangle message after creation, focus changes and selection changes. It can
 * also write each column's width and display position under keys built from a caller-chosen prefix
 * and read them back later. POEGPKLGEMGNOOHLFCEPANIBPHIIPFKDKOCI restores widths through
 * NEBEOHBBNFEECLIOPBOCLJKMECHJFENPHPCG first, then reorders the columns. Keys go by column index,
 * so saving and restoring need the same prefix and the same column set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using Microsoft.Win32;

namespace ZALRIZO
{
    class DKEHBOFLHJIDKMNHFMJPOKOEMHPKAOJPCHAA : System.Windows.Forms.ListView
    {
        private IContainer components = null;

        public DKEHBOFLHJIDKMNHFMJPOKOEMHPKAOJPCHAA() : base()
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
            InitializeComponent();
            DoubleBuffered = true;
            // Hide the focus rectangle
            BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.BEHINGIJCLGAJDMGMNICFNPOJDOMBDFNKPHH(Handle, 295, 65537, 0);
        }

        /// <summary>
        /// Container constructor: the control joins the container so it is disposed with it; unlike
        /// the parameterless constructor it sends no focus-rectangle message, leaving that to
        /// OnGotFocus, OnEnter and OnSelectedIndexChanged.
        /// </summary>
        public DKEHBOFLHJIDKMNHFMJPOKOEMHPKAOJPCHAA(IContainer container)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
            container.Add(this);
            InitializeComponent();
            DoubleBuffered = true;
        }

        protected override void InitLayout()
        {
            // Control is about to be shown
            base.InitLayout();

            // Apply the explorer theme
            try
            {
                // The empty catch swallows a theming failure, so the list keeps its default look
                // instead of failing to show.
                BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.KPKIODLLIDBMELKFJOAEIDEEOIILBMDPLILB(Handle, "explorer", null);
            }
            catch { };
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Hide the focus rectangle
            BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.BEHINGIJCLGAJDMGMNICFNPOJDOMBDFNKPHH(Handle, 295, 65537, 0);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            // Hide the focus rectangle
            BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.BEHINGIJCLGAJDMGMNICFNPOJDOMBDFNKPHH(Handle, 295, 65537, 0);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Hide the focus rectangle
            BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.BEHINGIJCLGAJDMGMNICFNPOJDOMBDFNKPHH(Handle, 295, 65537, 0);
        }

        public void KDGEJCFOBOGFOIDLGCKKACAAHHALNPOEBPAE(string prefix)
        {
            // Keys are prefix + "ColumnWidth-" + index and prefix + "ColumnPosition-" + index,
            // e.g. prefix "Main" and column 2 give "MainColumnWidth-2"; the restore methods read
            // these same keys.
            for (int i = 0; i < Columns.Count; i++)
            {
                IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.MDGAGGOLAGBDJHNAIANPJKJEKHPMNOFJBGKC(prefix + "ColumnWidth-" + i.ToString(), Columns[i].Width);
                IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.MDGAGGOLAGBDJHNAIANPJKJEKHPMNOFJBGKC(prefix + "ColumnPosition-" + i.ToString(), Columns[i].DisplayIndex);
            }
            IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.FMBPAAFBGLIDKGFGEMDHDDPPOCENAGJJEHFA();
        }

        protected void NEBEOHBBNFEECLIOPBOCLJKMECHJFENPHPCG(string prefix)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                int width = IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.NANJJOOPABHOIPNOEKJEMHNEDOLNHMAKBDHK(prefix + "ColumnWidth-" + i.ToString(), -1);
                // Only widths from 1 to 1999 are applied; a missing (-1 default), zero, negative
                // or larger value leaves the column at its current width.
                if (width != -1 && width < 2000 && width > 0)
                {
                    Columns[i].Width = width;
                }
            }
        }

        public void POEGPKLGEMGNOOHLFCEPANIBPHIIPFKDKOCI(string prefix)
        {
            // Check them
            NEBEOHBBNFEECLIOPBOCLJKMECHJFENPHPCG(prefix);
            // Widths are already applied at this point, so they stay even if the reorder is
            // abandoned. The SortedList maps stored position to column index and yields its keys
            // in ascending order.
            SortedList s = new SortedList();
            int i;
            for (i = 0; i < Columns.Count; i++)
            {
                int pos = IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.NANJJOOPABHOIPNOEKJEMHNEDOLNHMAKBDHK(prefix + "ColumnPosition-" + i.ToString(), -1);
                // One column without a stored position abandons the whole reorder, including
                // columns already read.
                if (pos < 0)
                {
                    // No stored position, keep the current column order.
                    return;
                }
                else
                {
                    // Duplicate positions move up to the next free key, e.g. stored positions 1,
                    // 1, 1 for columns 0, 1, 2 become keys 1, 2, 3.
                    while (s.Contains(pos))
                    {
                        pos++;
                    }
                    s.Add(pos, i);
                }
            }

            int d;
            foreach (int pos in s.Keys) {
                d = pos;
                // Keys past the last column, from bumping or stale data, are clamped to
                // Columns.Count - 1; with three columns and keys 1, 2, 3, columns 1 and 2 both get
                // DisplayIndex 2, column 2 last.
                if (d >= Columns.Count) {
                    d = Columns.Count - 1;
                }
                Columns[(int)s[pos]].DisplayIndex = d;
            }
            return;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
