using System.Collections.Generic;

namespace EvreRo.Cxf3
{
    /// <summary>
    /// One formula of a colour in a CxF3 paint line. The first colorant is the base; the others are
    /// the tints, as percentages of the volume.
    /// </summary>
    public class Cxf3Recipe
    {
        public string Name { get; private set; }
        public string ProductName { get; private set; }
        public string ColorSpecification { get; private set; }
        /// <summary>"1" when the formula is approved.</summary>
        public string Approved { get; private set; }
        public string Comments { get; set; }
        public List<Cxf3Colorant> Colorants { get; private set; }
        /// <summary>Set once the recipe has been considered for its product.</summary>
        public bool AlreadyUsedForProduct { get; set; }

        public Cxf3Recipe(string name, string productName, string colorSpecification, string approved, string comments, List<Cxf3Colorant> colorants)
        {
            Name = name;
            ProductName = productName;
            ColorSpecification = colorSpecification;
            Approved = approved;
            Comments = comments;
            Colorants = colorants;
        }
    }
}
