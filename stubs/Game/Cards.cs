// Stand-in for the game's cards: CardInfo, CardInfoStat, CardThemeColor, the card face
// (CardInfoDisplayer, which lays out title, description and stat rows), the card offer
// (CardChoice: a hand drawn at random by rarity) and the pick (ApplyCardStats: the card's stat
// template applied to the player, then the card's own OnAddCard).
using System.Collections.Generic;
using TMPro;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName = "";
    public string cardDestription = "";
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public bool allowMultiple = true;
    public GameObject cardArt;
    public CardInfo sourceCard;
}

public class CardInfoStat
{
    public bool positive;
    public string stat;
    public string amount;
}

public class CardThemeColor
{
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, NatureBrown, ColdBlue, MagicPink }
}

public class CardInfoDisplayer : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI effectText;
    public GameObject grid;
    public GameObject statObject;
    public GameObject chargeObj;

    // The card face: a title box, a description box and a grid of label/amount rows.
    private void Awake()
    {
        nameText = Text("Title", transform, new Vector2(200f, 40f), 30f);
        grid = new GameObject("Grid", typeof(RectTransform));
        grid.transform.SetParent(transform, false);
        ((RectTransform)grid.transform).sizeDelta = new Vector2(200f, 140f);
        var layout = grid.AddComponent<VerticalLayoutGroup>();
        layout.childControlWidth = true;
        effectText = Text("Description", grid.transform, new Vector2(200f, 66f), 18f);
        statObject = new GameObject("StatTemplate", typeof(RectTransform));
        statObject.transform.SetParent(grid.transform, false);
        statObject.SetActive(false);
    }

    public void DrawCard(CardInfoStat[] stats, string cardName, string description = "", Sprite image = null, bool charge = false)
    {
        nameText.text = cardName.ToUpper();
        effectText.text = description;
        effectText.gameObject.SetActive(!string.IsNullOrEmpty(description));
        for (int i = grid.transform.childCount - 1; i >= 0; i--)
        {
            Transform row = grid.transform.GetChild(i);
            if (row.name == "Stat") Object.DestroyImmediate(row.gameObject);
        }
        foreach (CardInfoStat stat in stats ?? new CardInfoStat[0])
        {
            var row = new GameObject("Stat", typeof(RectTransform));
            row.transform.SetParent(grid.transform, false);
            ((RectTransform)row.transform).sizeDelta = new Vector2(200f, 22f);
            Text("Label", row.transform, new Vector2(120f, 22f), 16f).text = stat.stat;
            Text("Amount", row.transform, new Vector2(80f, 22f), 16f).text = stat.amount;
        }
    }

    private static TextMeshProUGUI Text(string name, Transform parent, Vector2 size, float fontSize)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = size;
        var t = go.AddComponent<TextMeshProUGUI>();
        t.fontSize = fontSize;
        return t;
    }
}

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public CardInfo[] cards = new CardInfo[0];
    public int pickrID = -1;
    public List<GameObject> spawnedCards = new List<GameObject>();

    private void Awake() { instance = this; }

    // Offers the picking player a hand of different cards, each drawn on its own card face.
    public void StartPick(int picksToSet, int pickerIDToSet)
    {
        // picksToSet is ignored here; in the game it sets how many picks this offer allows.
        pickrID = pickerIDToSet;
        foreach (GameObject old in spawnedCards) Destroy(old);
        spawnedCards.Clear();
        for (int i = 0; i < 5; i++)
        {
            GameObject card = SpawnUniqueCard(new Vector3(i * 4f - 8f, 0f, 0f), Quaternion.identity);
            if (card != null) spawnedCards.Add(card);
        }
    }

    private GameObject SpawnUniqueCard(Vector3 pos, Quaternion rot)
    {
        for (int tries = 0; tries < 200; tries++)
        {
            GameObject source = GetRanomCard();
            if (source == null) continue;
            CardInfo info = source.GetComponent<CardInfo>();
            if (spawnedCards.Exists(c => c.GetComponent<CardInfo>().sourceCard == info)) continue;
            var card = new GameObject(info.cardName);
            card.transform.SetPositionAndRotation(pos, rot);
            CardInfo shown = card.AddComponent<CardInfo>();
            shown.cardName = info.cardName;
            shown.sourceCard = info;
            var face = new GameObject("CardBase", typeof(RectTransform));
            face.transform.SetParent(card.transform, false);
            face.AddComponent<CardInfoDisplayer>().DrawCard(info.cardStats, info.cardName, info.cardDestription);
            return card;
        }
        return null;
    }

    // A card at random, weighted by rarity; a card the picker holds comes again only when it
    // allows copies.
    private GameObject GetRanomCard()
    {
        Player picker = PlayerManager.instance != null ? PlayerManager.instance.players.Find(p => p.playerID == pickrID) : null;
        var pool = new List<CardInfo>();
        float total = 0f;
        foreach (CardInfo c in cards)
        {
            if (!c.allowMultiple && picker != null && picker.data.currentCards.Exists(h => h.cardName == c.cardName)) continue;
            pool.Add(c);
            total += Weight(c.rarity);
        }
        float roll = Random.value * total;
        foreach (CardInfo c in pool)
        {
            roll -= Weight(c.rarity);
            if (roll <= 0f) return c.gameObject;
        }
        return pool.Count > 0 ? pool[pool.Count - 1].gameObject : null;
    }

    private static float Weight(CardInfo.Rarity rarity)
    {
        return rarity == CardInfo.Rarity.Common ? 1f : rarity == CardInfo.Rarity.Uncommon ? 0.4f : 0.1f;
    }

    public void Pick(GameObject pickedCard)
    {
        pickedCard.GetComponent<CardInfo>().sourceCard.GetComponent<ApplyCardStats>().Pick(pickrID);
        foreach (GameObject c in spawnedCards) Destroy(c);
        spawnedCards.Clear();
    }
}

public enum PickerType { Team, Player }

public class ApplyCardStats : MonoBehaviour
{
    public void Pick(int pickerID, bool forcePick = false, PickerType pickerType = PickerType.Player)
    {
        // forcePick and pickerType are ignored here, so only the picking player gets the card; in
        // the game PickerType.Team gives it to each player of that team.
        Player player = PlayerManager.instance.players.Find(p => p.playerID == pickerID);
        if (player != null) ApplyStats(player);
    }

    private void ApplyStats(Player player)
    {
        // Only these stats carry over here; the game's ApplyCardStats copies many more fields of
        // the card's Gun, CharacterStatModifiers and Block.
        CharacterData data = player.data;
        Gun gun = data.weaponHandler.gun;
        GunAmmo gunAmmo = gun.GetComponentInChildren<GunAmmo>();
        Gun g = GetComponent<Gun>();
        if (g != null)
        {
            gun.damage *= g.damage;
            gun.knockback *= g.knockback;
            gun.projectileSpeed *= g.projectileSpeed;
            gun.attackSpeed *= g.attackSpeed;
            gun.reloadTime *= g.reloadTime;
            gun.gravity *= g.gravity;
            gun.reflects += g.reflects;
            gun.percentageDamage += g.percentageDamage;
            gun.ammoReg += g.ammoReg;
            gun.ignoreWalls |= g.ignoreWalls;
            gun.bursts += g.bursts;
            gun.timeBetweenBullets += g.timeBetweenBullets;
            gun.numberOfProjectiles += g.numberOfProjectiles;
            gun.spread += g.spread;
            gunAmmo.maxAmmo = Mathf.Max(1, gunAmmo.maxAmmo + g.ammo);
            gunAmmo.ReloadAmmo(false);
        }
        CharacterStatModifiers s = GetComponent<CharacterStatModifiers>();
        if (s != null)
        {
            data.stats.movementSpeed *= s.movementSpeed;
            data.maxHealth *= s.health;
            data.health *= s.health;
        }
        Block b = GetComponent<Block>();
        if (b != null) data.block.cdMultiplier *= b.cdMultiplier;
        CardInfo info = GetComponent<CardInfo>();
        data.currentCards.Add(info);
        GetComponent<CustomCard>()?.OnAddCard(player, gun, gunAmmo, data, data.healthHandler, player.GetComponent<Gravity>(), data.block, data.stats);
    }
}
