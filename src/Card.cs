/// <summary>
/// Serializable card data covering base, bonus and max stats, cost, rarity, level and XP, faction
/// and family, grid footprint, creature pieces, status, stack count and a DateTime named sleep.
/// </summary>
[System.Serializable]
public class Card
{
    public int deckIndex = 0;
    public CardType cardType;
    public int cardID;
    public string cardName;
    public string fileName;
    public string cardDescription;
    public int attack;
    public int attackBonus;
    public int attackMax;
    public int defense;
    public int defenseBonus;
    public int defenseMax;
    public RangeType range;
    public int rarity;
    public int ability;
    public int health;
    public int deckCost;
    public int evolution;
    public int level;
    public int xp;
    public FactionType faction;
    public FamilyType family;
    public int[] creaturePieces;	// This creature's pieces.
    public int creatureWidth;		// Width of creature (in grid squares)
    public int creatureHeight;		// Height of creature (in grid squares)
    public int creatureDurability;
    public CreatureStatus creatureStatus;
    public int stackCardQuantity;
    public float imageAnchor;
    public bool isEnabled;
    public System.DateTime sleep;

    /// <summary>
    /// Leaves every field at its default, so serializers and object initializers can build cards.
    /// </summary>
    public Card()
    {
    }

    /// <summary>
    /// Copies each field of oldCard one by one, so oldCard must not be null.
    /// </summary>
    public Card(Card oldCard)
    {
        deckIndex = oldCard.deckIndex;
        cardType = oldCard.cardType;
        cardID = oldCard.cardID;
        cardName = oldCard.cardName;
        fileName = oldCard.fileName;
        cardDescription = oldCard.cardDescription;
        attack = oldCard.attack;
        attackBonus = oldCard.attackBonus;
        attackMax = oldCard.attackMax;
        defense = oldCard.defense;
        defenseBonus = oldCard.defenseBonus;
        defenseMax = oldCard.defenseMax;
        range = oldCard.range;
        rarity = oldCard.rarity;
        ability = oldCard.ability;
        health = oldCard.health;
        deckCost = oldCard.deckCost;
        evolution = oldCard.evolution;
        level = oldCard.level;
        xp = oldCard.xp;
        faction = oldCard.faction;
        family = oldCard.family;
        // Only the array reference is copied, so both cards share the same creaturePieces elements
        // and a change to one shows in the other.
        creaturePieces = oldCard.creaturePieces;
        creatureWidth = oldCard.creatureWidth;
        creatureHeight = oldCard.creatureHeight;
        creatureDurability = oldCard.creatureDurability;
        creatureStatus = oldCard.creatureStatus;
        stackCardQuantity = oldCard.stackCardQuantity;
        imageAnchor = oldCard.imageAnchor;
        isEnabled = oldCard.isEnabled;
        sleep = oldCard.sleep;
    }
}
