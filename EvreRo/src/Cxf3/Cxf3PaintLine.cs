/*
 * Groups the data read for one paint line: a list of color items, formulation file info, and a
 * lookup of color specifications by id. Each id is stored only once. Adding an id twice or asking
 * for an unknown one throws ApplicationException, so callers can check HasCxf3ColorSpecification
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix.Formulation;


namespace EvreRo.Cxf3
{
    public class Cxf3PaintLine
    {
        public IList<Cxf3ColorItem> Cxf3ColorItems { get; private set; }
        private readonly IDictionary<string, Cxf3ColorSpecification> Cxf3ColorSpecifications;
        public IEnumerable<Cxf3FormulationInfo> IFSFiles { get; private set; }

        public Cxf3PaintLine()
        {
            Cxf3ColorItems = new List<Cxf3ColorItem>();
            Cxf3ColorSpecifications = new Dictionary<string, Cxf3ColorSpecification>();
            IFSFiles = new List<Cxf3FormulationInfo>();
        }

        public void AddCxf3ColorItem(Cxf3ColorItem colorItem)
        {
            Cxf3ColorItems.Add(colorItem);
        }

        public void AddIFSFiles(IEnumerable<Cxf3FormulationInfo> ifsFiles)
        {
            // Replaces the stored sequence instead of appending to it, so a later call discards
            // the files given earlier.
            IFSFiles = ifsFiles;
        }

        public bool HasCxf3ColorSpecification(string colorSpecification)
        {
            // Uses a Dictionary lookup, so a null id throws ArgumentNullException instead of
            // returning false.
            return Cxf3ColorSpecifications.ContainsKey(colorSpecification);
        }

        public void AddCxf3ColorSpecifications(string specificationId, Cxf3ColorSpecification colorSpecification)
        {
            if (HasCxf3ColorSpecification(specificationId))
            {
                throw new ApplicationException(string.Format("The Cxf3 Color Specification '{0}' has already been added to this Cxf3PaintLine object", specificationId));
            }
            
            Cxf3ColorSpecifications.Add(specificationId, colorSpecification);
        }

        public Cxf3ColorSpecification GetCxf3ColorSpecification(string colorSpecificationId)
        {
            if (!HasCxf3ColorSpecification(colorSpecificationId))
            {
                throw new ApplicationException(string.Format("The Cxf3 Color Specification '{0}' does not exist", colorSpecificationId));
            }

            return Cxf3ColorSpecifications[colorSpecificationId];
        }

        public IList<string> GetCxf3ColorSpecificationIds()
        {
            // ToList builds a new list, so changing it leaves the stored specifications alone;
            // Dictionary does not guarantee key order.
            return Cxf3ColorSpecifications.Keys.ToList();
        }


        public void AddCxf3ColorItems(IEnumerable<Cxf3ColorItem> colorItems)
        {
            foreach (var colorItem in colorItems)
            {
                Cxf3ColorItems.Add(colorItem);
            }
        }
    }
}
