/*
 * Pooled floating popup that shows attack and defense percentage changes when buffs, hexes or a
 * random hit apply. Each static Spawn overload takes an instance from PoolBoss and calls
 * SetPercentage, which writes signed percent text, picks which icons to show and scale in, and
 * starts iTween moves. Update then fades every sprite and text along an alpha curve and despawns
 * the instance once its time runs out. isInitialAbility, set by SetPercentage, chooses between the
 * full duration and the half-length random-hit duration computed in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Shows a text effect when a Bonus/Hex ability is triggered.
/// </summary>
public class AbilityEffectText : MonoBehaviour 
{

    /// <summary>
    /// Seconds a regular popup lives and fades over; Awake halves it for random-hit popups.
    /// </summary>
    public float animateTime;
    /// <summary>
    /// Half of animateTime, set once in Awake; used only when isInitialAbility is false.
    /// </summary>
    private float animateTimePassiveBuff;
    public AnimationCurve alphaCurve;
    public AnimationCurve alphaCurvePassiveBuff;

    /// <summary>
    /// SetPercentage indexes 0 and 1 directly as the attack and defense icons, so at least two
    /// entries are required.
    /// </summary>
    public SpriteRenderer[] sprites;
    /// <summary>
    /// Every entry gets the text and alpha, but only the first one is moved.
    /// </summary>
    public TextMesh[] textsAtk;
    public TextMesh[] textsDef;
    /// <summary>
    /// Vertical drift distance: positive for a bonus above 1, negative for a penalty or no change.
    /// </summary>
    public float textMoveAmount;

    /// <summary>
    /// Seconds since the last SetPercentage; reset there and advanced in Update.
    /// </summary>
    private float time;

    private Vector3 startTextAtkPosition;
    private Vector3 startTextDefPosition;
    /// <summary>
    /// Keeps Awake from recapturing positions or halving the duration a second time.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// True selects alphaCurve over animateTime in Update; false selects alphaCurvePassiveBuff over
    /// the half duration.
    /// </summary>
    private bool isInitialAbility = true; // abilities of buffs & hexes.

    /// <summary>
    /// Example: animateTime 2 gives random-hit popups a 1 second life.
    /// </summary>
    void Awake()
    {
        if(!isInitialized)
        {
            startTextAtkPosition = textsAtk[0].transform.localPosition;
            startTextDefPosition = textsDef[0].transform.localPosition;
            isInitialized = true;
            animateTimePassiveBuff = animateTime / 2f;
        }
    }

    /// <summary>
    /// For BattleRandomHit, attack shows 1 minus the value and defense a fixed 1; e.g. 0.3 gives
    /// atkBonus 0.7, shown as -30%. Every other type shows the same multiplier for both stats.
    /// </summary>
    public static void Spawn(AbilityEffectText prefab, Vector3 pos, Ability ability)
    {
        Transform transform = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
        AbilityEffectText abilityEffectText = transform.GetComponent<AbilityEffectText>();

        if (ability.abilityType == AbilityType.BattleRandomHit)
        {
            abilityEffectText.SetPercentage(1 - ability.abilityEffectPercentage, 1, ability.abilityType);
        }

        else
        {
            abilityEffectText.SetPercentage(ability.abilityEffectPercentage, ability.abilityEffectPercentage, ability.abilityType);
        }
    }

    /// <summary>
    /// The list must be non-empty because the popup is labelled with the first ability's type.
    /// </summary>
    public static void Spawn(AbilityEffectText prefab, Vector3 pos,List<Ability> abilities)
    {
        Transform transform = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
        AbilityEffectText abilityEffectText = transform.GetComponent<AbilityEffectText>();

        float atkbonus = 1f;
        float defbonus = 1f;

        // figure out if only one passed in has effect on atk and def
        foreach(Ability a in abilities)
        {
            switch(a.abilityType)
            {
                case AbilityType.StartBuff:
                case AbilityType.StartHex:
                    // Deviations from 1 are added, not multiplied: StartBuff 1.2 plus
                    // StartHexMagic 0.9 gives attack 1.1 and defense 1.2.
                    atkbonus += a.abilityEffectPercentage - 1f;
                    defbonus += a.abilityEffectPercentage - 1f;
                    break;

                case AbilityType.StartBuffMagic:
                case AbilityType.StartHexMagic:
                    atkbonus += a.abilityEffectPercentage - 1f;
                    break;

                case AbilityType.StartBuffProtection:
                case AbilityType.StartHexProtection:
                    defbonus += a.abilityEffectPercentage - 1f;

                    break;
                // battle random hit only happens when passed solo
                case AbilityType.BattleRandomHit:
                    // Replaces the accumulated defense value instead of adding to it.
                    defbonus = a.abilityEffectPercentage;
                    break;
            }
        }
        Debug.Log("Actual percentage: " + atkbonus + "," + defbonus);
        // then, clamp the percentages
        atkbonus = Mathf.Clamp(atkbonus, 1f - SingletonPersistent<GameManager>.Instance.abilityEffectCap, 1f + SingletonPersistent<GameManager>.Instance.abilityEffectCap);
        defbonus = Mathf.Clamp(defbonus, 1f - SingletonPersistent<GameManager>.Instance.abilityEffectCap, 1f + SingletonPersistent<GameManager>.Instance.abilityEffectCap);

        // then round the bonuses so display is better
        atkbonus = Mathf.Round(atkbonus * 1000f) / 1000f;
        defbonus = Mathf.Round(defbonus * 1000f) / 1000f;

        abilityEffectText.SetPercentage(atkbonus, defbonus, abilities[0].abilityType);
    }

    /// <summary>
    /// Random Hit effect because it needs custom values
    /// </summary>
    public static void Spawn(AbilityEffectText prefab, Vector3 pos, List<Ability> abilities, float attackChange, float defenseChange)
    {
        Transform transform = PoolBoss.Spawn(prefab.transform, pos, Quaternion.identity, PoolBoss.Instance.transform);
        AbilityEffectText abilityEffectText = transform.GetComponent<AbilityEffectText>();
        abilityEffectText.SetPercentage(attackChange, defenseChange, abilities[0].abilityType);
    }
    /// <summary>
    /// Sets or the text or animates it.
    /// </summary>
    private void SetPercentage(float atkBonus, float defBonus, AbilityType _abilityType)
    {
        int percentage_;
        string atkText = string.Empty;
        string defText = string.Empty;

        if(atkBonus > 1f) // positive buff amount
        {
            percentage_ = Mathf.RoundToInt((atkBonus - 1) * 100);
            atkText = '+' + percentage_.ToString() + '%';
        }
        else
        {
            percentage_ = Mathf.RoundToInt((1 - atkBonus) * 100);

            atkText = '-' + percentage_.ToString() + '%';

        }

        if (defBonus > 1f) // positive buff amount
        {
            percentage_ = Mathf.RoundToInt((defBonus - 1) * 100);
            defText = "+" + percentage_.ToString() + '%';
        }
        else
        {

            percentage_ = Mathf.RoundToInt((1 - defBonus) * 100);

            defText = "-" + percentage_.ToString() + '%';

        }



        for (int i = 0; i < textsAtk.Length; i++)
        {
            textsAtk[i].text = atkText;
        }

        for (int i = 0; i < textsDef.Length; i++)
        {
            textsDef[i].text = defText;
        }

        // A pooled instance may still have an icon disabled from its previous use, so both are
        // re-enabled first.
        sprites[0].enabled = true;
        sprites[1].enabled = true;
        // Magic types keep only the attack icon and protection types only the defense icon. Every
        // other type scales in all sprites from half size.
        switch(_abilityType)
        {
            // Magic gets Attack boost so only show swirl
            case AbilityType.StartBuffMagic:
            case AbilityType.StartHexMagic:
            case AbilityType.BattleBuffMagic:
            case AbilityType.BattleHexMagic:
                // disable defense icon
                sprites[1].enabled = false;
                StartCoroutine(Auto.ScaleFrom(sprites[0].transform, sprites[0].transform.localScale * 0.5f, animateTime));

                break;

            // Protection gets Defense boost so only show shield
            case AbilityType.StartBuffProtection:
            case AbilityType.StartHexProtection:
            case AbilityType.BattleBuffProtection:
            case AbilityType.BattleHexProtection:
                // disable attack icon
                sprites[0].enabled = false;
                StartCoroutine(Auto.ScaleFrom(sprites[1].transform, sprites[1].transform.localScale * 0.5f, animateTime));
                break;

            default:
                for (int i = 0; i < sprites.Length; i++)
                {
                    StartCoroutine(Auto.ScaleFrom(sprites[i].transform, sprites[i].transform.localScale * 0.5f, animateTime));
                }
                break;
        }

        Transform t = textsAtk[0].transform;

        // With animateTime 2, the random-hit attack text moves for 0.85 s and the whole popup
        // fades out over 1 s.
        if(_abilityType == AbilityType.BattleRandomHit)
        {
            t.localPosition = new Vector3(0, 0, 0);
            var amount = new Vector3(0, atkBonus > 1f ? textMoveAmount : -textMoveAmount);
            iTween.MoveBy(t.gameObject,
                iTween.Hash("amount", amount, "time", animateTimePassiveBuff - 0.15f, "islocal", true, "easetype", iTween.EaseType.linear));
            isInitialAbility = false;
        }

        else // For regular effects (random hit's target individual reactions) i.e. the human readable buff/hex
        {
            // The move ends 0.15 s before the fade finishes.
            t.localPosition = new Vector3(0, 2.4f, 0);
            var amount = new Vector3(0, atkBonus > 1f ? textMoveAmount : -textMoveAmount);
            iTween.MoveBy(t.gameObject,
                iTween.Hash("amount", amount, "time", animateTime - 0.15f, "islocal", true, "easetype", iTween.EaseType.linear));

            isInitialAbility = true;
        }

        Transform t2 = textsDef[0].transform;
        // The defense text always starts at y -4 and moves for the full animateTime, including on
        // random hits.
        t2.localPosition = new Vector3(0, -4f, 0);
        var amount2 = new Vector3(0, defBonus > 1f ? textMoveAmount : -textMoveAmount);
        iTween.MoveBy(t2.gameObject,
            iTween.Hash("amount", amount2, "time", animateTime - 0.15f, "islocal", true, "easetype", iTween.EaseType.linear));

        // Restores full opacity and restarts the clock so a reused instance plays its fade from
        // the beginning.
        SetAlpha(1f);
        time = 0;
       
    }

    /// <summary>
    /// The curve is read at normalized time; e.g. animateTime 2 and time 1.5 on a regular popup
    /// evaluate alphaCurve at 0.75.
    /// </summary>
    void Update()
    {
        time += Time.deltaTime;

        if (time < animateTime && isInitialAbility)
        {
            SetAlpha(alphaCurve.Evaluate(time / animateTime));
        }

        else if (time < animateTimePassiveBuff && !isInitialAbility)
        {
            SetAlpha(alphaCurvePassiveBuff.Evaluate(time / animateTimePassiveBuff));
        }

        else
        {
            PoolBoss.Despawn(transform);
        }
    }



    /// <summary>
    /// Changes only the alpha channel of each colour and keeps its RGB values.
    /// </summary>
    private void SetAlpha(float alpha)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            Color color = sprites[i].color;
            color.a = alpha;
            sprites[i].color = color;
        }

        for (int i = 0; i < textsAtk.Length; i++)
        {
            Color color = textsAtk[i].color;
            color.a = alpha;
            textsAtk[i].color = color;
        }

        for (int i = 0; i < textsDef.Length; i++)
        {
            Color color = textsDef[i].color;
            color.a = alpha;
            textsDef[i].color = color;
        }
    }
}
