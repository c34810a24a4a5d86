// Part of the game server stand-in: the Debug* requests of the game's debug panel. Each changes
// the account (or the world) as its name says.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlayerIOClient.Server
{
	internal sealed partial class GameServer
	{
		bool DebugRequest(ServerSession s, Account a, Message m)
		{
			switch (m.Type)
			{
				case "DebugGiveAllCards":
				{
					foreach (JsonObject c in seed.T("Cards").Where(c => Js.Int(c, "isenabled", 1) != 0))
					{
						a.characterDeck.Add(new CharacterEntry { id = Js.Int(c, "id"), level = Js.Int(c, "level", 1), evolution = Js.Int(c, "evolution", 1) });
					}
					foreach (JsonObject c in seed.T("MetaCreatures").Where(c => a.creatureDeck.All(x => x.id != Js.Int(c, "id"))))
					{
						a.creatureDeck.Add(new CreatureEntry { id = Js.Int(c, "id"), level = 1, durability = 1 });
					}
					foreach (JsonObject c in seed.T("StackCards")) GiveStack(a, Js.Int(c, "id"), seed.G("stackCardMaxQuantity"));
					// The client clears its formation after this reply; the server does the same.
					a.formation = Enumerable.Range(0, Battle.Rows * Battle.Columns).Select(i => new FormationSlot()).ToList();
					JsonObject p = a.ToPlayerObject();
					JsonObject decks = new JsonObject { ["creatureDeck"] = p["creatureDeck"].DeepClone(), ["stackDeck"] = p["stackDeck"].DeepClone(), ["characterDeck"] = p["characterDeck"].DeepClone() };
					Send(s, "DebugGiveAllCardsResult", ResultSuccess, decks.ToJsonString());
					return true;
				}
				case "DebugRefillEnergy":
					a.questEnergy = Math.Max(a.questEnergy, seed.MaxEnergy(a.level));
					a.pvpEnergy = Math.Max(a.pvpEnergy, seed.G("maxPVPEnergy"));
					Send(s, "DebugRefillEnergyResult", ResultSuccess, a.questEnergy);
					return true;
				case "DebugGive50KCoins":
					a.coins += 50000;
					Send(s, "DebugGive50KCoinsResult", ResultSuccess, a.coins);
					return true;
				case "DebugGive100Gems":
					a.gems += 100;
					Send(s, "DebugGive100GemsResult", ResultSuccess, a.gems);
					return true;
				case "DebugResetAccount":
				{
					// A new account's state under the same identity.
					Account fresh = CreateAccount(a.connect, a.token, a.username, a.faction, a.leaderCardID, a.useFBProfileImage);
					state.accounts.Remove(fresh);
					fresh.key = a.key;
					fresh.facebookId = a.facebookId;
					fresh.customerServiceID = a.customerServiceID;
					fresh.countryCode = a.countryCode;
					fresh.tutorialComplete = false;
					state.accounts[state.accounts.IndexOf(a)] = fresh;
					foreach (ServerSession other in sessions.Where(x => x.Account == a)) { other.Account = fresh; other.Battle = null; }
					s.Account = fresh;
					Send(s, "DebugResetAccountResult", ResultSuccess, PlayerJson(fresh));
					return true;
				}
				case "DebugCreateTestAccounts":
					for (int i = 0; i < 8; i++) CreateTestAccount();
					Send(s, "DebugCreateTestAccountsResult", ResultSuccess);
					return true;
				case "DebugGive5CreatureKeys":
				{
					int pieces = seed.T("MetaCreatures").Count * seed.G("piecesPerCreature");
					List<int> completed = new List<int>();
					for (int i = 0; i < 5; i++) completed.Add(GivePiece(a, rng.Next(pieces)));
					Send(s, "DebugGive5CreatureKeysResult", ResultSuccess, Js.Ints(a.creaturePieces).ToJsonString());
					foreach (int c in completed) CreatureCompleted(s, a, c);
					return true;
				}
				case "DebugCreateFakeScores":
				{
					int max = Math.Max(1, m.Count > 0 ? m.GetInt(0) : 200);
					foreach (Account o in state.accounts.Where(o => o != a))
					{
						CloseEvents(o);
						o.dailyEvent.score = rng.Next(1, max + 1);
						o.weeklyEvent.score = o.dailyEvent.score + rng.Next(0, 4 * max + 1);
					}
					Send(s, "DebugCreateFakeScoresResult", ResultSuccess);
					return true;
				}
				case "DebugReplaySavedMatch":
					// The stand-in saves no matches and the game defines no reply message for this request.
					UnityEngine.Debug.LogWarning("Server stand-in: no saved match " + m.GetString(0) + "; nothing to replay");
					return true;
				default:
					return false;
			}
		}

		/// <summary>A rival account: a starting deck plus a few stronger cards, some creature pieces and a country.</summary>
		void CreateTestAccount()
		{
			int n = state.nextAccount;
			Account b = CreateAccount("test", "rival-" + n, "Test Rival " + n, 1 + rng.Next(3), -1, false);
			b.isBot = true;
			b.level = 1 + rng.Next(Math.Min(8, seed.MaxLevel));
			List<JsonObject> pool = seed.T("Cards").Where(c => Js.Int(c, "rarity") <= 3).ToList();
			int[] columns = { 1, 3, 0 };
			for (int i = 0; i < columns.Length; i++)
			{
				int id = Js.Int(pool[rng.Next(pool.Count)], "id");
				b.characterDeck.Add(new CharacterEntry { id = id, level = 1 + rng.Next(2 * b.level) });
				b.formation[Battle.Columns + columns[i]] = new FormationSlot { cardtype = CardTypes.Character, index = b.characterDeck.Count - 1 };
			}
			int pieces = seed.T("MetaCreatures").Count * seed.G("piecesPerCreature");
			for (int i = 0; i < 3; i++) b.creaturePieces.Add(rng.Next(pieces));
			List<JsonObject> countries = seed.T("CountryInfo");
			b.countryCode = Js.Str(countries[rng.Next(countries.Count)], "isoCode");
		}
	}
}
