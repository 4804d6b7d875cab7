/*
 * A generic dialog for creating power-system model files: it names the command add-in, sets the
 * title for the power-system type, and sets each candidate model's Created flag from the active
 * rail point's existing files.
 */
using System.Windows.Forms;
using Bentley.ResourceManagement;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.Electric
{
    public class CreateESStationFileForm<TModel> : global::milavan.BIMDesign.Model.CreateModelFileForm<TModel>
    where TModel : milavanModelBase, new()
    {
        public CreateESStationFileForm(CivilTypes civilType) : base(civilType)
        {

        }

        /// <summary>
        /// Returns the static AddIn.Addin instance.
        /// </summary>
        public override IMatchLifetime CommandAddIn
        {
            get
            {
                return AddIn.Addin;
            }
        }

        /// <summary>
        /// Only CivilTypes.电力系统 gets a title here; for any other type the form's Text keeps
        /// whatever the base set.
        /// </summary>
        public override void InitalizeTitle()
        {
            var civilType = this.CivilType;
            if (civilType == CivilTypes.电力系统)
            {
                this.Text = "创建电力系统文件";
            }
        }

        /// <summary>
        /// mModelBases is replaced on every call with the models for the active rail point code.
        /// Each model is then matched to the rail point's file objects of this civil type by
        /// milavanCode. Created becomes false when a match exists and true when none does.
        /// </summary>
        override public void InitalizeModels()
        {
            mModelBases = mModelBase.GetModelBases(ProjectManager.Instance.ActiveRailPointCode);
            var navinfo = ProjectManager.Instance.ActiveRailPoint;
            var list = navinfo.GetNavFileObjectFromCivilType(base.CivilType);
            // When the rail point has no file objects of this type, every Created flag keeps the
            // value GetModelBases gave it.
            if (list != null && list.Count > 0)
            {
                foreach (var item in mModelBases)
                {
                    var existnav = list.Find(arg => arg.milavanCode == item.milavanCode);
                    item.Created = existnav != null ? false : true;
                }
            }
        }
    }
}
