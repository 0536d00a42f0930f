/*
 * Attaches guide metadata to a field and may be applied several times to the same field. The
 * metadata is a category set, an index, an optional sprite name, a service and a DLC requirement.
 * The eight constructors differ only in which of these they take. Every property also has a public
 * setter, so an attribute usage can set any of them as a named argument.
 */
using System;

/// <summary>
/// Field-level metadata, repeatable on the same field. Every constructor sets all five properties
/// except sprite, which stays null unless a constructor takes it; unspecified dlc, categories and
/// service default to None.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class GuideMetaDataAttribute : Attribute
{
    public GuideMetaDataAttribute(int index)
    {
        dlc = SteamHelper.DLC.None;
        categories = GuideInfo.Categories.None;
        this.index = index;
        service = ItemClass.Service.None;
    }

    public GuideMetaDataAttribute(int index, ItemClass.Service service)
    {
        dlc = SteamHelper.DLC.None;
        categories = GuideInfo.Categories.None;
        this.index = index;
        this.service = service;
    }

    /// <summary>
    /// The first two overloads take index first, but this overload and every later one take
    /// categories first.
    /// </summary>
    public GuideMetaDataAttribute(GuideInfo.Categories categories, int index)
    {
        dlc = SteamHelper.DLC.None;
        this.categories = categories;
        this.index = index;
        service = ItemClass.Service.None;
    }

    public GuideMetaDataAttribute(
        GuideInfo.Categories categories,
        int index,
        SteamHelper.DLC dlc)
    {
        this.dlc = dlc;
        this.categories = categories;
        this.index = index;
        service = ItemClass.Service.None;
    }

    /// <summary>
    /// The sprite and dlc overloads share their first two parameters, so the type of the third
    /// argument picks between them.
    /// </summary>
    public GuideMetaDataAttribute(
        GuideInfo.Categories categories,
        int index,
        string sprite)
    {
        dlc = SteamHelper.DLC.None;
        this.categories = categories;
        this.index = index;
        this.sprite = sprite;
        service = ItemClass.Service.None;
    }

    public GuideMetaDataAttribute(
        GuideInfo.Categories categories,
        int index,
        string sprite,
        ItemClass.Service service)
    {
        dlc = SteamHelper.DLC.None;
        this.categories = categories;
        this.index = index;
        this.sprite = sprite;
        this.service = service;
    }

    public GuideMetaDataAttribute(
        GuideInfo.Categories categories,
        int index,
        string sprite,
        SteamHelper.DLC dlc)
    {
        this.dlc = dlc;
        this.categories = categories;
        this.index = index;
        this.sprite = sprite;
        service = ItemClass.Service.None;
    }

    /// <summary>
    /// This is the only constructor that sets a sprite, a dlc and a service together.
    /// </summary>
    public GuideMetaDataAttribute(
        GuideInfo.Categories categories,
        int index,
        string sprite,
        SteamHelper.DLC dlc,
        ItemClass.Service service)
    {
        this.dlc = dlc;
        this.categories = categories;
        this.index = index;
        this.sprite = sprite;
        this.service = service;
    }

    public GuideInfo.Categories categories { get; set; }

    public int index { get; set; }

    public string sprite { get; set; }

    public ItemClass.Service service { get; set; }

    public SteamHelper.DLC dlc { get; set; }
}
