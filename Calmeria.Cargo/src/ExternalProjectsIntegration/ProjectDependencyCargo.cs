/*
 * Links a project to a dependent id under a dependency type, with change tracking. The
 * parameterless constructor sets IsNew true. The three-argument one assigns through the setters,
 * then clears IsChanged and sets IsNew false. Because IsNew is get-only, only the constructors
 * decide it.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectDependencyCargo : IPersistable
    {
        private string _dependencyType;
        private string _projectId;
        private string _dependentId;

        public ProjectDependencyCargo()
        {
            IsNew = true;
        }

        public ProjectDependencyCargo(
            string dependencyType,
            string projectId,
            string dependentId)
        {
            DependencyType = dependencyType;
            ProjectId = projectId;
            DependentId = dependentId;
            IsChanged = false;
            IsNew = false;
        }

        public string DependencyType
        {
            get => _dependencyType;
            set
            {
                // A differing value is stored and flagged; the three-argument constructor triggers
                // this for non-null arguments and resets the flag afterwards.
                if (value != _dependencyType)
                {
                    _dependencyType = value;
                    IsChanged = true;
                }
            }
        }

        public string ProjectId
        {
            get => _projectId;
            set
            {
                if (value != _projectId)
                {
                    _projectId = value;
                    IsChanged = true;
                }
            }
        }

        public string DependentId
        {
            get => _dependentId;
            set
            {
                if (value != _dependentId)
                {
                    _dependentId = value;
                    IsChanged = true;
                }
            }
        }

        public bool IsChanged { get; set; }
        /// <summary>
        /// Fixed at construction, so a record from the parameterless constructor keeps reporting
        /// new for its whole lifetime.
        /// </summary>
        public bool IsNew { get; }
    }
}
