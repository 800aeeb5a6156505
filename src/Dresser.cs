/*
 * Dresses a Spine-animated character from item data. The weapon is applied as a skeleton skin,
 * hats and bracelets as single attachments, the cloak as a separate child object, and the body
 * skin as a mask texture in a MaterialPropertyBlock. Equipment comes from
 * SetupManager.data.itemCategories by index (0 weapon, 1 hat, 3 cloak, 4 skin) or from a
 * semicolon-separated string. Start calls Initialize, which dresses everything and looks up the
 * weapon bones on the object named Character. Update then moves the weapon-trail objects onto
 * those bones every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using XftWeapon;

public class Dresser : MonoBehaviour {
    /// <summary>
    /// Shown and hidden by ToggleCloak, and given this object's SkeletonAnimation each time it is
    /// shown.
    /// </summary>
    public Cloak cloak;

    /// <summary>
    /// Mask texture restored by ToggleSkin(false); if unset, turning the skin off leaves the
    /// current mask in place.
    /// </summary>
    public Texture defaultTexture;
    public MeshRenderer renderer;
    public SkeletonAnimation anim;
    /// <summary>
    /// When set, equipping a weapon plays the generic idle animation instead of the weapon's own
    /// idle.
    /// </summary>
    public bool isShowcase;

    public WeaponEffectAssigner weaponEffectAssigner;

    /// <summary>
    /// Set only in Initialize and left null on objects not named Character, which keeps Update and
    /// trail activation away from the trails.
    /// </summary>
    Spine.Bone trackedBone;
    Spine.Bone trackedBone2;
    public GameObject weaponTrail;
    public GameObject weaponTrail2;
    public GameObject weaponTrailTip;
    public GameObject weaponTrailTip2;

    void Awake() {
    }

    void Start() {
        Initialize();
        weaponEffectAssigner.renderer = renderer;
    }

    public void SetHatVisible(bool visible) {
        if (visible) {
            // Category 1 holds the equipped hat; its id is dressed through the head slot.
            DressItem("head", SetupManager.data.itemCategories[1].equippedItem.id);
        }
        else {
            UndressHat();
        }
    }

    public void SetWeaponVisible(bool visible) {
        if (visible) {
            // Reapplies the weapon skin that UndressWeapon reset to default; trails restart only
            // if Initialize found the matching bone.
            anim.skeleton.SetSkin(SetupManager.data.itemCategories[0].equippedItem.id);
            if (trackedBone != null && weaponTrail != null) {
                weaponTrail.GetComponent<XWeaponTrail>().Activate();
            }
            if (trackedBone2 != null && weaponTrail2 != null) {
                weaponTrail2.GetComponent<XWeaponTrail>().Activate();
            }
        }
        else {
            UndressWeapon();
        }
    }

    void Update() {
        if (trackedBone != null) {
            // Bone world coordinates are in skeleton space, so TransformPoint maps them through
            // this object to scene space; subtracting 90 degrees lines the trail's local Y axis,
            // where the tip sits, up with the bone's Y axis.
            weaponTrail.transform.position = transform.TransformPoint(new Vector3(trackedBone.worldX, trackedBone.worldY, 0f));
            weaponTrail.transform.rotation = Quaternion.Euler(new Vector3(0, 0, trackedBone.WorldRotationY - 90f));
        }
        if (trackedBone2 != null) {
            weaponTrail2.transform.position = transform.TransformPoint(new Vector3(trackedBone2.worldX, trackedBone2.worldY, 0f));
            weaponTrail2.transform.rotation = Quaternion.Euler(new Vector3(0, 0, trackedBone2.WorldRotationY - 90f));
        }
    }

    /// <summary>
    /// Equips one item: head and bracelet change one attachment, cloak shows the cloak object, and
    /// any other slot name is treated as a weapon. An empty itemId does nothing; hat0 and bracelet0
    /// clear their slot.
    /// </summary>
    public void DressItem(string slot, string itemId, int level = -1) {
        if (itemId != string.Empty) {
            int skinId = 0;
            switch (slot) {
                case "head":
                    if (itemId == "hat0") {
                        anim.skeleton.SetAttachment("Hat", null);
                    }
                    else {
                        // Attachment names are the item id under an Items/ prefix.
                        anim.skeleton.SetAttachment("Hat", "Items/" + itemId);
                    }
                    break;
                case "bracelet":
                    if (itemId == "bracelet0") {
                        anim.skeleton.SetAttachment("Bracer", null);
                    }
                    else {
                        anim.skeleton.SetAttachment("Bracer", "Items/" + itemId);
                    }
                    break;
                case "cloak":
                    ToggleCloak(true, SetupManager.data.itemCategories[3].itemsByName[itemId]);
                    break;
                default:
                    // -1 means read the level from the weapon category; DressWithJSON passes an
                    // explicit level instead.
                    int parsedLevel = level;
                    if (parsedLevel == -1) {
                        parsedLevel = (int)SetupManager.data.itemCategories[0].itemsByName[itemId].level;
                    }

                    // Level 6 gives effect 3, other levels above 3 give 2, the rest give 1: level
                    // 5 gives 2, level 0 gives 1.
                    if (parsedLevel == 6) {
                        weaponEffectAssigner.AssignEffect(3);
                    }
                    else if (parsedLevel > 3) {
                        weaponEffectAssigner.AssignEffect(2);
                    }
                    else {
                        weaponEffectAssigner.AssignEffect(1);
                    }
                    anim.skeleton.SetSkin(itemId);

                    if (isShowcase) {
                        anim.state.SetAnimation(0, "GeneralIdle", true);
                    }
                    else {
                        // Outside the showcase the idle animation is chosen per weapon through
                        // ComboManager.
                        anim.state.SetAnimation(0, ComboManager.GetIdleString(SetupManager.items[itemId]), true);
                    }
                    break;
            }
        }
    }

    public void DressAll() {
        // Clearing first keeps any slot with nothing to dress from holding an older item.
        UndressAll();
        for (int i = 0; i < 6; i++) {
            SetupManager.Item equippedItem = SetupManager.data.itemCategories[i].equippedItem;
            // Categories 0 to 2 dress through the first wield slot their item lists; 3 is the
            // cloak, shown only if it has colors; 4 is the skin mask; 5 is visited but not used.
            if (i < 3 && equippedItem.wieldSlots.Count > 0) {
                DressItem(equippedItem.wieldSlots[0], equippedItem.id);
            }
            else if (i == 3) {
                if (equippedItem.colors.Count > 0) {
                    ToggleCloak(true, equippedItem);
                }
            }
            else if (i == 4) {
                ToggleSkin(true, equippedItem);
            }
        }
    }

    /// <summary>
    /// The input is split on semicolons as level;weapon;head;bracelet;cloak;skin. Each piece is
    /// applied in its own try, so an unknown id or a missing piece skips only that piece.
    /// </summary>
    public void DressWithJSON(string rawJson) {
        UndressAll();
        // Generic idle is set first; dressing a weapon below may replace it.
        anim.state.SetAnimation(0, "GeneralIdle", true);

        if (rawJson != string.Empty && rawJson != null) {
            string[] pieces = rawJson.Split(new[] { ';' });
            int level = 0;
            // A non-numeric level leaves 0, which DressItem takes as a real level (effect 1)
            // rather than looking one up.
            int.TryParse(pieces[0], out level);
            try {
                DressItem("weapon", pieces[1], level);
            }
            catch { }
            try {
                DressItem("head", pieces[2]);
            }
            catch { }
            try {
                DressItem("bracelet", pieces[3]);
            }
            catch { }
            try {
                ToggleCloak(true, SetupManager.items[pieces[4]]);
            }
            catch { }
            try {
                ToggleSkin(true, SetupManager.items[pieces[5]]);
            }
            catch { }
        }
    }

    public void Initialize() {
        // Other objects skip all of this, so their tracked bones stay null.
        if (gameObject.name == "Character") {
            DressAll();
            int subCategory = SetupManager.data.itemCategories[0].equippedItem.subCategory;
            // Subcategories 0 and 1 follow both hand bones with two trails; any other subcategory
            // follows the single LowerHandle bone.
            if (subCategory == 0 || subCategory == 1) {
                trackedBone = anim.skeleton.FindBone("RightHandWeapon");
                trackedBone2 = anim.skeleton.FindBone("LeftHandWeapon");
                // trailLength places the tip along the trail's local Y axis, the axis Update
                // aligns with the bone.
                weaponTrailTip2.transform.localPosition = new Vector3(0f, SetupManager.data.itemCategories[0].equippedItem.trailLength, 0f);
                weaponTrail2.SetActive(true);
            }
            else {
                trackedBone = anim.skeleton.FindBone("LowerHandle");
            }
            weaponTrailTip.transform.localPosition = new Vector3(0f, SetupManager.data.itemCategories[0].equippedItem.trailLength, 0f);
            weaponTrail.SetActive(true);

            if (trackedBone != null && weaponTrail != null) {
                weaponTrail.GetComponent<XWeaponTrail>().Activate();
            }
            if (trackedBone2 != null && weaponTrail2 != null) {
                weaponTrail2.GetComponent<XWeaponTrail>().Activate();
            }
        }
    }

    public void UndressAll() {
        UndressWeapon();
        UndressBracelet();
        UndressHat();
        ToggleSkin(false);
        ToggleCloak(false);
    }

    public void UndressWeapon() {
        // All five weapon attachment slots are cleared before the skin returns to default.
        anim.skeleton.SetAttachment("Weapon", null);
        anim.skeleton.SetAttachment("InnerLeftHandWeapon", null);
        anim.skeleton.SetAttachment("OuterLeftHandWeapon", null);
        anim.skeleton.SetAttachment("InnerRightHandWeapon", null);
        anim.skeleton.SetAttachment("OuterRightHandWeapon", null);
        anim.skeleton.SetSkin("default");

        if (weaponTrail != null) {
            weaponTrail.GetComponent<XWeaponTrail>().Deactivate();
        }
        if (weaponTrail2 != null) {
            weaponTrail2.GetComponent<XWeaponTrail>().Deactivate();
        }
    }

    public void UndressHat() {
        anim.skeleton.SetAttachment("Hat", null);
    }

    public void UndressBracelet() {
        anim.skeleton.SetAttachment("Bracer", null);
    }

    /// <summary>
    /// Hides the cloak when turned off or when the item has no colors; otherwise shows it with the
    /// item's colors and length.
    /// </summary>
    public void ToggleCloak(bool active, SetupManager.Item item = null) {
        if (active == false) {
            cloak.gameObject.SetActive(false);
        }
        else if (item.colors.Count == 0) {
            cloak.gameObject.SetActive(false);
        }
        else {
            cloak.anim = anim;
            cloak.gameObject.SetActive(true);

            if (active && item != null) {
                SetCloakColor(item.colors);
                cloak.SetLength(item.length);
            }
        }
    }

    public void ToggleSkin(bool active, SetupManager.Item item = null) {
        if (active) {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // The mask is loaded by item id from Resources/Textures; if none is found, the
            // renderer keeps its current property block.
            Texture texture = Resources.Load<Texture>("Textures/" + item.id);
            if (texture != null) {
                block.SetTexture("_MaskTex", texture);
                renderer.SetPropertyBlock(block);
            }
        }
        else {
            if (defaultTexture != null) {
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                block.SetTexture("_MaskTex", defaultTexture);
                renderer.SetPropertyBlock(block);
            }
        }
    }

    /// <summary>
    /// Exactly two strings give the line a gradient from first to second; one string, or more than
    /// two, uses the first color for both ends. The sprite always takes the first.
    /// </summary>
    public void SetCloakColor(List<string> colorStrings) {
        Color color1;
        Color color2;
        ColorUtility.TryParseHtmlString(colorStrings[0], out color1);
        if (colorStrings.Count == 2) {
            ColorUtility.TryParseHtmlString(colorStrings[1], out color2);
        }
        else {
            color2 = color1;
        }

        cloak.cloakSprite.color = color1;
        cloak.lineRenderer.SetColors(color1, color2);
    }

    /// <summary>
    /// Hides the hat and the weapon with its trails; bracelet, cloak and skin stay on.
    /// </summary>
    public void DropItems() {
        SetHatVisible(false);
        SetWeaponVisible(false);
    }

    public void DropHat() {
        SetHatVisible(false);
    }
}
