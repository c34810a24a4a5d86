// Part of the game server stand-in: the numbers of the game's enums as the server sends and reads
// them. The server can't reference the game's assembly, so these copy its values: keep them equal
// to src/CardType.cs, BattleType.cs, BattleAction.cs, AbilityType.cs, RewardType.cs, TicketType.cs,
// InGameCurrency.cs, EventTypes.cs, RangeType.cs, FactionType.cs and ServerErrorCode.cs.
namespace PlayerIOClient.Server
{
	internal static class CardTypes { internal const int None = 0, Character = 1, Creature = 2, StackCard = 3, CreaturePart = 4; }
	internal static class BattleTypes { internal const int QuestBattle = 0, PVPCreatureBattle = 1, PVPEventBattle = 2; }
	internal static class Actions
	{
		internal const int FireAbility = 0, ReceiveAbility = 1, EndOfAbilities = 2, Attack = 3, Kill = 4, EndOfAttacks = 5,
			Move = 6, EndOfMoves = 7, EndRound = 8, EndBattle = 9, Pause = 10, Reward = 11;
	}
	internal static class Abilities
	{
		internal const int StartBuff = 2, StartBuffMagic = 3, StartBuffProtection = 4, StartHex = 5, StartHexMagic = 6, StartHexProtection = 7;
	}
	internal static class Rewards { internal const int None = 0, NewStackCard = 1, NewCharacterCard = 2, NewCreatureCard = 3, NewCreaturePiece = 4, Coins = 5, Gems = 6, XP = 7, CardPack = 8, Ticket = 9; }
	internal static class Currency { internal const int Soft = 1, Hard = 2; }
	internal static class Ranges { internal const int Short = 1, Medium = 2, Long = 3; }
	internal static class Factions
	{
		internal const int None = 0;
		internal static readonly string[] Names = { "None", "Misery", "Mischief", "Mayhem" };
	}
	internal static class Errors
	{
		internal const int General = 0, NoPlayerObject = 1, LockedQuest = 2, NotEnoughEnergy = 3, PVPOpponentNotFound = 4, EmptyFormation = 5,
			NameWrongLength = 6, NotEnoughGems = 7, UnableToLoadQuestOpponentFormation = 8, UnableToLoadCardPack = 9, CardPackBuyLimitReached = 10,
			NotEnoughCoins = 11, UnableToLoadCharacterCardDB = 12, UnableToLoadMasterCardList = 13, DoesNotOwnCard = 14, UnableToLoadDB = 15,
			CreatureDurabilityAlreadyFull = 16, TooManyAdViews = 17, UnableToSavePlayerObjectOnLogin = 18, Banned = 19, UnacceptableWordInName = 20;
	}
}
