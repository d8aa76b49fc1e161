// Stand-in for ParadoxNotion.Design.CategoryAttribute (NodeCanvas package): an editor menu category, no effect at run time.
using System;

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public readonly string category;
        public CategoryAttribute(string category) { this.category = category; }
    }
}
