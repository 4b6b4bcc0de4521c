namespace GameCore.Data
{
    /// <summary>
    /// Character attributes. The values are the keys of the config's attribute table (see
    /// Config.GetAttributeByName); like CharacterPropertyEnum, survivor values count from 1 and
    /// maniac values from 101. NoAttribute (0, the default) means none or not looked up yet;
    /// AllAttributes stands for every attribute and is no config key.
    /// </summary>
    public enum CharacterAttributeEnum
    {
        AllAttributes = -1,
        NoAttribute = 0,

        SurvivorSpeed = 1,
        SurvivorStealth,
        SurvivorEnginery,
        SurvivorMedicine,
        SurvivorMorale,
        SurvivorVitality,

        ManiacSpeed = 101,
        ManiacStrength,
    }
}
