/*
 * Fixes the generic element collection to Element, with an empty constructor and one taking a
 * sequence.
 */
using System.Collections.Generic;

namespace Evvitor.Service.Core.Data
{
    public class ElementCollection : ElementCollection<Element>
    {
        public ElementCollection()
        {
        }

        public ElementCollection(IEnumerable<Element> elements) : base(elements)
        {
        }
    }
}
