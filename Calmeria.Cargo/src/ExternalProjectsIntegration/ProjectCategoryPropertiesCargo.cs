/*
 * Holds per-category settings, whether the category is used in calculation and whether a
 * description is required, with change tracking. Each setter stores the value and flags a change
 * only when it differs. The parameterless constructor marks the record new. The three-argument
 * constructor writes fields directly and leaves IsNew and IsChanged at their false defaults, so it
 * describes an existing, unchanged record.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectCategoryPropertiesCargo : IPersistable
    {
        private string _categoryId;
        private bool _useInCalculation;
        private bool _descriptionRequired;

        public ProjectCategoryPropertiesCargo()
        {
            IsNew = true;
        }
        public ProjectCategoryPropertiesCargo(string categoryId, bool useInCalculation, bool descriptionRequired)
        {
            _categoryId = categoryId;
            _useInCalculation = useInCalculation;
            _descriptionRequired = descriptionRequired;
        }

        public string CategoryId
        {
            get => _categoryId;
            set
            {
                // Assigning an equal value does nothing, so setting a field back to its original
                // value after a change leaves IsChanged true.
                if (value != _categoryId)
                {
                    IsChanged = true;
                    _categoryId = value;
                }
            }
        }

        public bool UseInCalculation
        {
            get => _useInCalculation;
            set
            {
                if (value != _useInCalculation)
                {
                    IsChanged = true;
                    _useInCalculation = value;
                }
            }
        }

        public bool DescriptionRequired
        {
            get => _descriptionRequired;
            set
            {
                if (value != _descriptionRequired)
                {
                    IsChanged = true;
                    _descriptionRequired = value;
                }
            }
        }

        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }
    }
}
