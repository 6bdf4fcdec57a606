/*
 * Collects the data for one named color: identifying strings, a CIELab value, and lists of recipes
 * and reflectance spectra. The constructor starts both lists empty, and the Add methods only
 * append, so an item never loses entries once they are added.
 */
using System.Collections.Generic;
using SoldaTix.Formulation;


namespace EvreRo.Cxf3
{
    public class Cxf3ColorItem
    {
        public List<Cxf3Recipe> Cxf3Recipes { get; private set; }
        public IList<Cxf3ReflectanceSpectrum> Cxf3Reflectances { get; private set; }
        public string ColorName { get; private set; }
        public string ColorNumber { get; private set; }
        public string ColorCollection { get; private set; }
        public string ColorBarCode { get; set; }
        public Cxf3ColorCIELab Cxf3ColorCIELab { get; private set; }
        public bool IsStandard { get; set; }
        public string ColorSpecification { get; set; }
        public string ObjectId { get; set; }
        public bool AlreadyUsed { get; set; }


        /// <summary>
        /// Bar code defaults to an empty string and IsStandard to true; ColorSpecification and
        /// AlreadyUsed keep their default values until their public setters are used.
        /// </summary>
        public Cxf3ColorItem(string colorName, string colorNumber, string objectId, string colorCollection, Cxf3ColorCIELab cxf3ColorCIELab, string colorBarCode = "", bool isStandard = true)
        {
            ColorName = colorName;
            ColorNumber = colorNumber;
            ObjectId = objectId;
            ColorCollection = colorCollection;
            Cxf3ColorCIELab = cxf3ColorCIELab;
            ColorBarCode = colorBarCode;
            IsStandard = isStandard;

            Cxf3Recipes = new List<Cxf3Recipe>();
            Cxf3Reflectances = new List<Cxf3ReflectanceSpectrum>();
        }

        public void AddCxf3Recipe(Cxf3Recipe recipe)
        {
            Cxf3Recipes.Add(recipe);
        }

        public void AddCxf3Recipes(List<Cxf3Recipe> recipes)
        {
            // AddRange throws ArgumentNullException on a null list, and duplicate recipes are
            // kept.
            Cxf3Recipes.AddRange(recipes);
        }

        public void AddCxf3ReflectanceSpectrum(Cxf3ReflectanceSpectrum refls)
        {
            Cxf3Reflectances.Add(refls);
        }
    }
}
