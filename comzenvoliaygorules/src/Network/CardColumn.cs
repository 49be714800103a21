/*
 * Numbers the nineteen Card table columns from 1 to 19, in the order of the column list in
 * Shared.AddCardSql.
 */
namespace com.zenvolia.ygorules.Network
{
    public enum CardColumn
    {
        _id = 1,
        KonamiId = 2,
        CardNumber = 3,
        SortName = 4,
        CardName = 5,
        CardType = 6,
        Attribute = 7,
        Level = 8,
        Icon = 9,
        ATK = 10,
        DEF = 11,
        CardText = 12,
        CardRulings = 13,
        YcsRulings = 14,
        CanBeUsed = 15,
        Restricted = 16,
        ImageUrl = 17,
        PendulumText = 18,
        PendulumScales = 19
    }
}
