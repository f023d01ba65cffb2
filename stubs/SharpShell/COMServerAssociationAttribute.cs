/*
 * Stand-in for the SharpShell library: the association attribute that tells which items a shell
 * extension serves. SharpShell's COM registration with Explorer is not rebuilt; the example host
 * reads these values to pick the handlers for a selection.
 */
using System;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        ClassOfExtension,
        Directory
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; }

        public string[] Associations { get; }
    }
}
