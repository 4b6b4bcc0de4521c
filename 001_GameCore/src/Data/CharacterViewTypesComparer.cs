/*
 * Compares CharacterViewTypes values by their integer value, through the shared enum comparer
 * base.
 */
using GameCore.Tools;
using UniRx;

namespace GameCore.Data
{
    [Comparer(typeof(CharacterViewTypes))]
    public class CharacterViewTypesComparer : Comparers.EnumComp<CharacterViewTypes>
    {
        protected override int ToInt(CharacterViewTypes obj)
        {
            return (int)obj;
        }
    }
}
