using System;

namespace OurMallGame.Services
{
    /// <summary>
    /// The parts of a character's look an item changes; an equip reports the parts to reload.
    /// </summary>
    [Flags]
    public enum CosmeticPart
    {
        None = 0,
        Makeup = 1,
        Clothes = 2,
        Accessory = 4,
        All = Makeup | Clothes | Accessory
    }
}
