using System.Collections.Generic;

namespace milavan.BIMDesign.Model
{
    public abstract class milavanModelBase
    {
        /// <summary>Code of the model; a file created for it is registered under this code.</summary>
        public string milavanCode { get; set; }

        public string Name { get; set; }

        /// <summary>Whether a file is to be created for the model (the tick in CreateModelFileForm).</summary>
        public bool Created { get; set; } = true;

        /// <summary>The models of this kind of the rail point railPointCode.</summary>
        public virtual List<milavanModelBase> GetModelBases(string railPointCode)
        {
            return new List<milavanModelBase>();
        }
    }
}
