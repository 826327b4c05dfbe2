namespace AirExplorer.Properties
{
    using KRBTabControl.Consumers;
    using KRBTabControl.Renderers;
    using Renci.Schemes;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The producer attribute for the AirExplorer Dark Theme.
    /// </summary>
    class ProducerIdentifier : AttrInstance
    {
        /// <summary>
        /// The context base style background color.
        /// </summary>
        public override Color ConcatBatchProxy => Color.FromArgb(255, 32, 32, 32);

        /// <summary>
        /// The abstract visual component-style foreground color.
        /// </summary>
        public override Color ComputeBatchProxy => Color.White;

        /// <summary>
        /// Executes the invoke batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color InvokeBatchProxy()
        {
            // Accent colour of the dark scheme; the light scheme returns plain blue from the same
            // member.
            return Color.FromArgb(255, 107, 136, 159);
        }

        /// <summary>
        /// Executes the move batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color MoveBatchProxy()
        {
            // Mid grey, also used as the hover background for flat buttons, radio buttons and
            // check boxes in this scheme.
            return Color.FromArgb(255, 95, 95, 95);
        }

        /// <summary>
        /// Executes the view batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color ViewBatchProxy()
        {
            return Color.FromArgb(255, 139, 139, 139);
        }

        /// <summary>
        /// Executes the exclude batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color ExcludeBatchProxy()
        {
            // Dark green so light text on it keeps enough contrast; the light scheme uses a pale
            // green here instead.
            return Color.FromArgb(255, 15, 101, 31);
        }

        /// <summary>
        /// Executes the visit batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color VisitBatchProxy()
        {
            // Same grey as the alternate toolbar and status strip background painted by the
            // renderer below.
            return Color.FromArgb(255, 51, 51, 51);
        }

        /// <summary>
        /// Executes the find batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color FindBatchProxy()
        {
            // Shared by three settings in InitBatchProxy, so changing it moves all of them
            // together.
            return Color.FromArgb(255, 51, 51, 51);
        }

        /// <summary>
        /// Executes the list batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color ListBatchProxy()
        {
            // Light grey against the dark background, where the light scheme uses a dark grey for
            // the same member.
            return Color.FromArgb(255, 193, 193, 193);
        }

        /// <summary>
        /// Executes the logout batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color LogoutBatchProxy()
        {
            return Color.FromArgb(255, 95, 95, 95);
        }

        /// <summary>
        /// Executes the compare batch operation.
        /// </summary>
        /// <returns>The ToolStripProfessionalRenderer.</returns>
        public override ToolStripProfessionalRenderer CompareBatchProxy()
        {
            // A new renderer is built on every call; SelectIndexer and DefineIndexer assign it to
            // ToolStripManager.Renderer.
            return new VisitorExpressionContainer();
        }

        /// <summary>
        /// The context decision validation color.
        /// </summary>
        public override Color ValidateBatchProxy => Color.FromArgb(255, 95, 95, 95);

        /// <summary>
        /// Sets the initialization production batch values.
        /// </summary>
        public override void InitBatchProxy(AccountStrategyConsumer reference)
        {
            // The tab control's consumer gets black here, while the light scheme passes
            // FindBatchProxy for the same setting.
            reference.ConcatProduct(Color.Black);

            reference.ExcludeProduct(FindBatchProxy());

            reference.NewProduct().ExcludeWorker(FindBatchProxy());

            reference.NewProduct().PatchWorker(FindBatchProxy());

            // The first two tag colours are white so text stays readable on the dark tab colours
            // set next.
            reference.CloneProduct().LoginTag(Color.White);

            reference.CloneProduct().RegisterTag(Color.White);

            // These three tag colours are near black, one step darker than the 32-grey form
            // background.
            reference.CloneProduct().InstantiateTag(Color.FromArgb(255, 12, 12, 12));

            reference.CloneProduct().InvokeTag(Color.FromArgb(255, 12, 12, 12));

            reference.CloneProduct().CountTag(Color.FromArgb(255, 12, 12, 12));

            reference.NewProduct().FillWorker(Color.FromArgb(255, 200, 200, 200));

            reference.NewProduct().GetWorker(Color.White);

            // The base call runs last, after every scheme colour has been set on the consumer.
            base.InitBatchProxy(reference);
        }

        /// <summary>
        /// Sets the initialization value for the batch.
        /// </summary>
        public override void InitBatchProxy(Button value)
        {
            // Only a string tag equal to "flatskin" selects the borderless style; any other tag,
            // or none, takes the bordered branch.
            if (value.Tag != null && value.Tag is string && (value.Tag as string) == "flatskin")
            {
                value.FlatStyle = FlatStyle.Flat;
                value.BackColor = ConcatBatchProxy;
                value.ForeColor = ComputeBatchProxy;
                // A zero border width hides the border, so the matching border colour matters only
                // if the width changes.
                value.FlatAppearance.BorderSize = 0;
                value.FlatAppearance.BorderColor = ConcatBatchProxy;
                value.FlatAppearance.MouseOverBackColor = MoveBatchProxy();
                // Pressed colour matches the normal background of bordered buttons, so a pressed
                // flat button looks like a resting bordered one.
                value.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 71, 71, 71);
            }
            else
            {
                // Bordered buttons stay flat in the dark scheme too, since the system-drawn style
                // would ignore these colours.
                value.FlatStyle = FlatStyle.Flat;
                value.BackColor = Color.FromArgb(255, 71, 71, 71);
                value.ForeColor = ComputeBatchProxy;
                value.FlatAppearance.BorderColor = Color.FromArgb(255, 200, 200, 200);
                value.FlatAppearance.MouseOverBackColor = MoveBatchProxy();
                value.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 71, 71, 71);
            }
        }

        /// <summary>
        /// Sets the initialization value for the batch.
        /// </summary>
        public override void InitBatchProxy(RadioButton value)
        {
            // Only button-looking radio buttons are restyled; the classic round ones keep their
            // default drawing.
            if (value.Appearance == Appearance.Button)
            {
                value.FlatStyle = FlatStyle.Flat;
                value.BackColor = ConcatBatchProxy;
                value.ForeColor = ComputeBatchProxy;
                // A checked radio button shows the hover grey, so selection and hover look the
                // same.
                value.FlatAppearance.CheckedBackColor = MoveBatchProxy();
                value.FlatAppearance.BorderColor = Color.FromArgb(255, 200, 200, 200);
                value.FlatAppearance.MouseOverBackColor = MoveBatchProxy();
                value.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 71, 71, 71);
            }
        }

        /// <summary>
        /// Sets the initialization value for the batch.
        /// </summary>
        /// <param name="def">The check box.</param>
        public override void InitBatchProxy(CheckBox def)
        {
            // Only button-looking check boxes are restyled; normal check boxes keep their default
            // look.
            if (def.Appearance == Appearance.Button)
            {
                def.FlatStyle = FlatStyle.Flat;
                def.BackColor = ConcatBatchProxy;
                def.ForeColor = ComputeBatchProxy;
                def.FlatAppearance.BorderSize = 0;
                // The checked background equals the normal background, so a checked state is not
                // shown by colour.
                def.FlatAppearance.CheckedBackColor = ConcatBatchProxy;
                def.FlatAppearance.BorderColor = ConcatBatchProxy;
                def.FlatAppearance.MouseOverBackColor = MoveBatchProxy();
                def.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 71, 71, 71);
            }
        }

        /// <summary>
        /// The VisitorExpressionContainer.
        /// </summary>
        public class VisitorExpressionContainer : ToolStripProfessionalRenderer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="VisitorExpressionContainer" /> class.
            /// </summary>
            public VisitorExpressionContainer()
                : base(new DarkColorTable(Color.FromArgb(95, 95, 95)))
            {
                // Square corners keep the 32-grey background from showing light pixels at the
                // corners.
                RoundedEdges = false;
            }

            /// <summary>
            /// Performs the OnRenderArrow operation.
            /// </summary>
            /// <param name="item">The item.</param>
            protected override void OnRenderArrow(ToolStripArrowRenderEventArgs item)
            {
                // The base class draws arrows dark by default, which would not show on the dark
                // menus.
                item.ArrowColor = Color.White;
                base.OnRenderArrow(item);
            }

            /// <summary>
            /// Performs the OnRenderItemText operation.
            /// </summary>
            /// <param name="last">The last.</param>
            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs last)
            {
                // Text colour is forced for every item, whatever ForeColor the item has.
                last.TextColor = Color.White;
                base.OnRenderItemText(last);
            }

            /// <summary>
            /// Performs the OnRenderToolStripContentPanelBackground operation.
            /// </summary>
            /// <param name="value">The value.</param>
            protected override void OnRenderToolStripContentPanelBackground(ToolStripContentPanelRenderEventArgs value)
            {
                // The panel colour is set during painting so it follows the active renderer
                // without any change to the form.
                value.ToolStripContentPanel.BackColor = Color.FromArgb(255, 32, 32, 32);
                base.OnRenderToolStripContentPanelBackground(value);
            }

            /// <summary>
            /// Performs the OnRenderToolStripBackground operation.
            /// </summary>
            /// <param name="spec">The spec.</param>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs spec)
            {
                // The tag is read as a nullable flags value; a missing or different tag gives
                // null, and GetValueOrDefault then has no flags set.
                var attributes = spec.ToolStrip.Tag as ToolbarAttributes?;
                // Status strips and toolbars tagged AlternateBack get the lighter 51-grey so they
                // stand out from the 32-grey form.
                if (spec.ToolStrip is StatusStrip || (attributes.GetValueOrDefault().HasFlag(ToolbarAttributes.AlternateBack)))
                {
                    spec.ToolStrip.BackColor = Color.FromArgb(51, 51, 51);
                }
                else
                {
                    spec.ToolStrip.BackColor = Color.FromArgb(255, 32, 32, 32);
                }
                // The base draws using the colour table after BackColor is set.
                base.OnRenderToolStripBackground(spec);
            }

            /// <summary>
            /// Performs the OnRenderToolStripPanelBackground operation.
            /// </summary>
            /// <param name="task">The task.</param>
            protected override void OnRenderToolStripPanelBackground(ToolStripPanelRenderEventArgs task)
            {
                task.ToolStripPanel.BackColor = Color.FromArgb(255, 32, 32, 32);
                base.OnRenderToolStripPanelBackground(task);
            }

            /// <summary>
            /// Performs the OnRenderToolStripBorder operation.
            /// </summary>
            /// <param name="first">The first.</param>
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs first)
            {
                // Status strips never get a border.
                if (first.ToolStrip is StatusStrip)
                {
                    return;
                }

                if (first.ToolStrip != null)
                {
                    var attributes = first.ToolStrip.Tag as ToolbarAttributes?;
                    // A toolbar tagged Noborder skips the border; an untagged one gets the default
                    // border.
                    if (!attributes.GetValueOrDefault().HasFlag(ToolbarAttributes.Noborder))
                    {
                        base.OnRenderToolStripBorder(first);
                    }

                    return;
                }

                // Reached only when the event has no ToolStrip, so the base draws as it normally
                // would.
                base.OnRenderToolStripBorder(first);
            }

            /// <summary>
            /// Performs the OnRenderImageMargin operation.
            /// </summary>
            /// <param name="ident">The ident.</param>
            protected override void OnRenderImageMargin(ToolStripRenderEventArgs ident)
            {
                // Any exception while drawing the image margin is swallowed, so the margin is left
                // undrawn rather than the paint failing.
                try
                {
                    base.OnRenderImageMargin(ident);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Defines the <see cref="DarkColorTable" />.
            /// </summary>
            private class DarkColorTable : ProfessionalColorTable
            {
                /// <summary>
                /// The selection color.
                /// </summary>
                private Color selectedColor;

                /// <summary>
                /// The border color.
                /// </summary>
                private Color borderColor;

                /// <summary>
                /// Initializes a new instance of the <see cref="DarkColorTable" /> class.
                /// </summary>
                /// <param name="spec">The spec.</param>
                public DarkColorTable(Color spec)
                {
                    // The selection colour comes from the constructor, where 95-grey is passed in,
                    // the same as MoveBatchProxy.
                    selectedColor = spec;
                    // One 71-grey is used for borders, pressed buttons and separators, matching
                    // the pressed colour of flat buttons.
                    borderColor = Color.FromArgb(71, 71, 71);
                }

                /// <summary>
                /// The ImageMarginGradientBegin.
                /// </summary>
                public override Color ImageMarginGradientBegin => Color.Black;

                /// <summary>
                /// The ImageMarginGradientEnd.
                /// </summary>
                public override Color ImageMarginGradientEnd => Color.Black;

                /// <summary>
                /// The ImageMarginGradientMiddle.
                /// </summary>
                public override Color ImageMarginGradientMiddle => Color.Black;

                /// <summary>
                /// The MenuItemSelected.
                /// </summary>
                public override Color MenuItemSelected => selectedColor;

                /// <summary>
                /// The MenuStripGradientEnd.
                /// </summary>
                public override Color MenuStripGradientEnd => selectedColor;

                /// <summary>
                /// The CheckSelectedBackground.
                /// </summary>
                public override Color CheckSelectedBackground => selectedColor;

                /// <summary>
                /// The ButtonSelectedGradientBegin.
                /// </summary>
                public override Color ButtonSelectedGradientBegin => selectedColor;

                /// <summary>
                /// The ButtonSelectedGradientEnd.
                /// </summary>
                public override Color ButtonSelectedGradientEnd => selectedColor;

                /// <summary>
                /// The ButtonSelectedGradientMiddle.
                /// </summary>
                public override Color ButtonSelectedGradientMiddle => selectedColor;

                /// <summary>
                /// The ButtonCheckedGradientBegin.
                /// </summary>
                public override Color ButtonCheckedGradientBegin => selectedColor;

                /// <summary>
                /// The ButtonCheckedGradientEnd.
                /// </summary>
                public override Color ButtonCheckedGradientEnd => selectedColor;

                /// <summary>
                /// The ButtonCheckedGradientMiddle.
                /// </summary>
                public override Color ButtonCheckedGradientMiddle => selectedColor;

                /// <summary>
                /// The ButtonSelectedBorder.
                /// </summary>
                public override Color ButtonSelectedBorder => borderColor;

                /// <summary>
                /// The ButtonSelectedHighlightBorder.
                /// </summary>
                public override Color ButtonSelectedHighlightBorder => borderColor;

                /// <summary>
                /// The MenuItemBorder.
                /// </summary>
                public override Color MenuItemBorder => borderColor;

                /// <summary>
                /// The ToolStripDropDownBackground.
                /// </summary>
                public override Color ToolStripDropDownBackground => Color.Black;

                /// <summary>
                /// The ButtonPressedGradientBegin.
                /// </summary>
                public override Color ButtonPressedGradientBegin => borderColor;

                /// <summary>
                /// The ButtonPressedGradientEnd.
                /// </summary>
                public override Color ButtonPressedGradientEnd => borderColor;

                /// <summary>
                /// The ButtonPressedGradientMiddle.
                /// </summary>
                public override Color ButtonPressedGradientMiddle => borderColor;

                /// <summary>
                /// The MenuItemPressedGradientBegin.
                /// </summary>
                public override Color MenuItemPressedGradientBegin => Color.FromArgb(255, 94, 94, 94);

                /// <summary>
                /// The MenuItemPressedGradientEnd.
                /// </summary>
                public override Color MenuItemPressedGradientEnd => Color.FromArgb(255, 94, 94, 94);

                /// <summary>
                /// The MenuItemPressedGradientMiddle.
                /// </summary>
                public override Color MenuItemPressedGradientMiddle => Color.FromArgb(255, 94, 94, 94);

                /// <summary>
                /// The ToolStripBorder.
                /// </summary>
                public override Color ToolStripBorder => borderColor;

                /// <summary>
                /// The StatusStripGradientBegin.
                /// </summary>
                public override Color StatusStripGradientBegin => borderColor;

                /// <summary>
                /// The StatusStripGradientEnd.
                /// </summary>
                public override Color StatusStripGradientEnd => borderColor;

                /// <summary>
                /// The SeparatorDark.
                /// </summary>
                public override Color SeparatorDark => borderColor;

                /// <summary>
                /// The SeparatorLight.
                /// </summary>
                public override Color SeparatorLight => borderColor;
            }
        }
    }
}
