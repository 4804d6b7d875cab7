/*
 * A dialog base class that lists the active rail point's models and lets the user tick which of
 * them get design files. On load, the title and model hooks run, then the list is filled with one
 * item per model, ticked when the model is already Created. Pressing OK copies the ticks back into
 * each model's Created flag and gathers the ticked models, which the caller reads after the dialog
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Bentley.ResourceManagement;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.Model
{
    /// <summary>
    /// Controls: "modelList" (one line "code  name" per model, ticked = Created), "okButton"
    /// (DialogResult.OK, collects the ticked models into milavanModels) and "cancelButton".
    /// </summary>
    public abstract class CreateModelFileForm<TModel> : Form where TModel : milavanModelBase, new()
    {
        /// <summary>
        /// A throwaway instance used only to call GetModelBases; the models it returns are separate
        /// objects.
        /// </summary>
        protected TModel mModelBase = new TModel();

        /// <summary>
        /// Item i of modelList stands for mModelBases[i]; CollectModels pairs them by index.
        /// </summary>
        protected List<milavanModelBase> mModelBases = new List<milavanModelBase>();

        /// <summary>The ticked models, after OK.</summary>
        public List<milavanModelBase> milavanModels = new List<milavanModelBase>();

        /// <summary>Whether files are created (copied from the seed file) and not only registered.</summary>
        public bool mCreateModel = true;

        private readonly CheckedListBox modelList;

        protected CreateModelFileForm(CivilTypes civilType)
        {
            CivilType = civilType;

            modelList = new CheckedListBox { Name = "modelList", Dock = DockStyle.Fill, CheckOnClick = true };
            Button okButton = new Button { Name = "okButton", Text = "确定", DialogResult = DialogResult.OK };
            Button cancelButton = new Button { Name = "cancelButton", Text = "取消", DialogResult = DialogResult.Cancel };
            // Click is raised before the modal dialog returns OK, so milavanModels is filled when
            // ShowDialog returns; Enter reaches it through AcceptButton.
            okButton.Click += (sender, e) => CollectModels();
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // The panel flows right to left, so adding Cancel first puts it at the right edge with
            // OK to its left.
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            Controls.Add(modelList);
            Controls.Add(buttons);

            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(360, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
        }

        public CivilTypes CivilType { get; }

        public abstract IMatchLifetime CommandAddIn { get; }

        public virtual void InitalizeTitle()
        {
            Text = "创建模型文件";
        }

        public virtual void InitalizeModels()
        {
            // Subclasses may override this; the default asks the model type for the active rail
            // point's models.
            mModelBases = mModelBase.GetModelBases(ProjectManager.Instance.ActiveRailPointCode);
        }

        protected override void OnLoad(EventArgs e)
        {
            InitalizeTitle();
            InitalizeModels();
            // Refilling from mModelBases in order keeps each item's index equal to its model's
            // index.
            modelList.Items.Clear();
            foreach (milavanModelBase model in mModelBases)
            {
                modelList.Items.Add(model.milavanCode + "  " + model.Name, model.Created);
            }
            base.OnLoad(e);
        }

        private void CollectModels()
        {
            milavanModels = new List<milavanModelBase>();
            // Bounding by both counts avoids an index error; models past the list keep their
            // Created flag and are left out.
            for (int i = 0; i < mModelBases.Count && i < modelList.Items.Count; i++)
            {
                // Unticking also clears Created, so the change shows on every listed model, not
                // only the collected ones.
                mModelBases[i].Created = modelList.GetItemChecked(i);
                if (mModelBases[i].Created)
                {
                    milavanModels.Add(mModelBases[i]);
                }
            }
        }
    }
}
