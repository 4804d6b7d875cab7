/*
 * Three item types that carry codes and quantities for placed elements. Each can be built from an
 * element or from an existing EC instance, and both are passed unchanged to the KSJItemTypeBase
 * constructor.
 */
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using KSJ.SDK.PlatformNET.Core;

namespace milavan.BIMDesign.ItemType
{
    /// <summary>Power-system quantities of a placed element.</summary>
    public class ElectricPrjItemType : KSJItemTypeBase
    {
        public ElectricPrjItemType(Element element) : base(element)
        {
        }

        public ElectricPrjItemType(IDgnECInstance instance) : base(instance)
        {
        }

        public string Id { get; set; }
        public string Classification { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Quantity and unit are strings, so any arithmetic on ESNum needs a conversion by the
        /// reader.
        /// </summary>
        public string ESNum { get; set; }
        public string ESUnit { get; set; }
    }

    /// <summary>Cable quantities of a placed cable.</summary>
    public class SSSEquipmentItemType : KSJItemTypeBase
    {
        public SSSEquipmentItemType(Element element) : base(element)
        {
        }

        public SSSEquipmentItemType(IDgnECInstance instance) : base(instance)
        {
        }

        public string Id { get; set; }
        public string Classification { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// As with the power-system type, the cable quantity is kept as text.
        /// </summary>
        public string SSSNum { get; set; }
        public string SSSUnit { get; set; }
    }

    /// <summary>Code of a placed section cable or duct.</summary>
    public class CommunicationPrjItemType : KSJItemTypeBase
    {
        public CommunicationPrjItemType(Element element) : base(element)
        {
        }

        public CommunicationPrjItemType(IDgnECInstance instance) : base(instance)
        {
        }

        /// <summary>
        /// This type carries only a code, with no quantity or unit.
        /// </summary>
        public string Code { get; set; }
    }
}
