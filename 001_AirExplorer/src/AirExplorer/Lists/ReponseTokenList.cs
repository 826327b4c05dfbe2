namespace AirExplorer.Lists
{
    using KRBTabControl.Consumers;
    using KRBTabControl.Renderers;
    using Renci.Schemes;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The responder declaration list for the AirExplorer Light Theme.
    /// </summary>
    class ReponseTokenList : AttrInstance
    {
        /// <summary>
        /// The context main background color.
        /// </summary>
        public override Color ConcatBatchProxy => Color.White;

        /// <summary>
        /// The abstract element main font foreground color.
        /// </summary>
        public override Color ComputeBatchProxy => Color.Black;

        /// <summary>
        /// Executes the invoke batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color InvokeBatchProxy()
        {
            // Plain blue accent, where the dark scheme uses a muted blue-grey.
            return Color.Blue;
        }

        /// <summary>
        /// Executes the move batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color MoveBatchProxy()
        {
            // Light grey close to white; in this scheme it is the same value as VisitBatchProxy.
            return Color.FromArgb(255, 240, 240, 240);
        }

        /// <summary>
        /// Executes the view batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color ViewBatchProxy()
        {
            return Color.Gainsboro;
        }

        /// <summary>
        /// Executes the exclude batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color ExcludeBatchProxy()
        {
            // Pale green on the white background, where the dark scheme uses a deep green.
            return Color.FromArgb(255, 130, 215, 146);
        }

        /// <summary>
        /// Executes the visit batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color VisitBatchProxy()
        {
            return Color.FromArgb(255, 240, 240, 240);
        }

        /// <summary>
        /// Executes the find batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color FindBatchProxy()
        {
            // Shared by the consumer settings in InitBatchProxy, so changing it moves both.
            return Color.FromArgb(255, 192, 192, 192);
        }

        /// <summary>
        /// Executes the list batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color ListBatchProxy()
        {
            return Color.FromArgb(255, 88, 88, 88);
        }

        /// <summary>
        /// Executes the logout batch operation.
        /// </summary>
        /// <returns>The Color.</returns>
        public override Color LogoutBatchProxy()
        {
            // Same pale blue as the flat button hover colour and the renderer's selection colour.
            return Color.FromArgb(255, 229, 243, 255);
        }

        /// <summary>
        /// The context composite verification validation color.
        /// </summary>
        public override Color ValidateBatchProxy => Color.LightSteelBlue;

        /// <summary>
        /// Executes the compare batch operation.
        /// </summary>
        /// <returns>The ToolStripProfessionalRenderer.</returns>
        public override ToolStripProfessionalRenderer CompareBatchProxy()
        {
            // A new renderer is built on every call, as in the dark scheme.
            return new CollectionObserverWriter();
        }

        /// <summary>
        /// Sets the initialization production batch values.
        /// </summary>
        public override void InitBatchProxy(AccountStrategyConsumer first)
        {
            // Unlike the dark scheme, which passes black, this setting takes the shared 192-grey.
            first.ConcatProduct(FindBatchProxy());

            first.ExcludeProduct(FindBatchProxy());

            first.NewProduct().ExcludeWorker(Color.FromArgb(255, 237, 237, 237));

            first.NewProduct().PatchWorker(Color.FromArgb(255, 237, 237, 237));

            // The tag colours mix pale blues and near-black; the base call below applies after all
            // of them are set.
            first.CloneProduct().LoginTag(Color.FromArgb(255, 185, 209, 234));

            first.CloneProduct().RegisterTag(Color.White);

            first.CloneProduct().InstantiateTag(Color.FromArgb(255, 12, 12, 12));

            first.CloneProduct().InvokeTag(Color.FromArgb(255, 191, 205, 219));

            first.CloneProduct().CountTag(Color.FromArgb(255, 0, 0, 0));

            first.NewProduct().FillWorker(Color.FromArgb(255, 0, 0, 0));

            first.NewProduct().GetWorker(Color.Black);

            // The base call runs last, after every scheme colour has been set.
            base.InitBatchProxy(first);
        }

        /// <summary>
        /// Sets the initialization value for the batch.
        /// </summary>
        public override void InitBatchProxy(Button item)
        {
            // Only a string tag equal to "flatskin" selects the flat style; anything else keeps
            // the system look.
            if (item.Tag != null && item.Tag is string && (item.Tag as string) == "flatskin")
            {
                item.FlatStyle = FlatStyle.Flat;
                item.BackColor = ConcatBatchProxy;
                item.ForeColor = ComputeBatchProxy;
                item.FlatAppearance.BorderColor = ConcatBatchProxy;
                // These transparent values are overwritten two lines down, so only the pale blues
                // that follow take effect.
                item.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 0, 0, 0);
                item.FlatAppearance.MouseDownBackColor = Color.FromArgb(0, 0, 0, 0);
                item.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 229, 243, 255);
                item.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 204, 232, 255);
            }
            else
            {
                // Standard style lets the system draw the button, so the FlatAppearance values
                // below have no visible effect.
                item.FlatStyle = FlatStyle.Standard;
                item.BackColor = ConcatBatchProxy;
                item.ForeColor = ComputeBatchProxy;
                item.FlatAppearance.BorderColor = ConcatBatchProxy;
                item.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 0, 0, 0);
                item.FlatAppearance.MouseDownBackColor = Color.FromArgb(0, 0, 0, 0);
                // Uses the system visual-style background instead of BackColor.
                item.UseVisualStyleBackColor = true;
            }
        }

        /// <summary>
        /// Sets the initialization value for the batch.
        /// </summary>
        public override void InitBatchProxy(RadioButton i)
        {
            // Only button-looking radio buttons are restyled; the others keep the default look.
            if (i.Appearance == Appearance.Button)
            {
                // Standard style with the visual-style background keeps the system look; the flat
                // colours are all set to white and never shown.
                i.FlatStyle = FlatStyle.Standard;
                i.BackColor = ConcatBatchProxy;
                i.ForeColor = ComputeBatchProxy;
                i.FlatAppearance.CheckedBackColor = ConcatBatchProxy;
                i.FlatAppearance.BorderColor = ConcatBatchProxy;
                i.FlatAppearance.MouseOverBackColor = ConcatBatchProxy;
                i.FlatAppearance.MouseDownBackColor = ConcatBatchProxy;
                i.UseVisualStyleBackColor = true;
            }
        }

        /// <summary>
        /// Sets the initialization value for the batch.
        /// </summary>
        public override void InitBatchProxy(CheckBox item)
        {
            // Only button-looking check boxes are restyled; the others keep the default look.
            if (item.Appearance == Appearance.Button)
            {
                item.FlatStyle = FlatStyle.Flat;
                item.BackColor = ConcatBatchProxy;
                item.ForeColor = ComputeBatchProxy;
                item.FlatAppearance.CheckedBackColor = ConcatBatchProxy;
                item.FlatAppearance.BorderColor = ConcatBatchProxy;
                // Hover and pressed use the same pale blues as the flat buttons, so the toggles
                // match them.
                item.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 229, 243, 255);
                item.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 204, 232, 255);
            }
        }

        /// <summary>
        /// The CollectionObserverWriter.
        /// </summary>
        public class CollectionObserverWriter : ToolStripProfessionalRenderer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CollectionObserverWriter" /> class.
            /// </summary>
            public CollectionObserverWriter()
                : base(new LightColorTable(Color.FromArgb(229, 243, 255)))
            {
                // Square corners, the same as the dark renderer.
                RoundedEdges = false;
            }

            /// <summary>
            /// Performs the OnRenderArrow operation.
            /// </summary>
            /// <param name="spec">The spec.</param>
            protected override void OnRenderArrow(ToolStripArrowRenderEventArgs spec)
            {
                // Black arrows and text keep the whole strip readable on the white background.
                spec.ArrowColor = Color.Black;
                base.OnRenderArrow(spec);
            }

            /// <summary>
            /// Performs the OnRenderItemText operation.
            /// </summary>
            /// <param name="key">The key.</param>
            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs key)
            {
                key.TextColor = Color.Black;
                base.OnRenderItemText(key);
            }

            /// <summary>
            /// Performs the OnRenderToolStripContentPanelBackground operation.
            /// </summary>
            /// <param name="v">The v.</param>
            protected override void OnRenderToolStripContentPanelBackground(ToolStripContentPanelRenderEventArgs v)
            {
                v.ToolStripContentPanel.BackColor = Color.White;
                base.OnRenderToolStripContentPanelBackground(v);
            }

            /// <summary>
            /// Performs the OnRenderToolStripBackground operation.
            /// </summary>
            /// <param name="item">The item.</param>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs item)
            {
                // Status strips get light grey and every other strip white; this scheme ignores
                // the AlternateBack tag.
                if (item.ToolStrip is StatusStrip)
                {
                    item.ToolStrip.BackColor = Color.FromArgb(255, 240, 240, 240);
                }
                else
                {
                    item.ToolStrip.BackColor = Color.White;
                }

                base.OnRenderToolStripBackground(item);
            }

            /// <summary>
            /// Performs the OnRenderToolStripBorder operation.
            /// </summary>
            /// <param name="config">The config.</param>
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs config)
            {
                // The empty branch leaves status strips without a border.
                if (config.ToolStrip is StatusStrip)
                {
                }
                else if (config.ToolStrip == null)
                {
                    base.OnRenderToolStripBorder(config);
                }
                else
                {
                    var attributes = config.ToolStrip.Tag as ToolbarAttributes?;
                    // A strip tagged Noborder skips the border; an untagged one gets the default
                    // border.
                    if (!attributes.GetValueOrDefault().HasFlag(ToolbarAttributes.Noborder))
                    {
                        base.OnRenderToolStripBorder(config);
                    }
                }
            }

            /// <summary>
            /// Performs the OnRenderImageMargin operation.
            /// </summary>
            /// <param name="key">The key.</param>
            protected override void OnRenderImageMargin(ToolStripRenderEventArgs key)
            {
                // Any exception while drawing the image margin is swallowed, as in the dark
                // renderer.
                try
                {
                    base.OnRenderImageMargin(key);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Defines the <see cref="LightColorTable" />.
            /// </summary>
            private class LightColorTable : ProfessionalColorTable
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
                /// Initializes a new instance of the <see cref="LightColorTable" /> class.
                /// </summary>
                /// <param name="param">The param.</param>
                public LightColorTable(Color param)
                {
                    // No image margin or drop-down border colours are overridden, so those keep
                    // the base table's values.
                    selectedColor = param;
                    // One pale blue is used for hover and pressed borders and pressed backgrounds.
                    borderColor = Color.FromArgb(204, 232, 255);
                }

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
                public override Color ToolStripDropDownBackground => Color.White;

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
            }
        }
    }
}
