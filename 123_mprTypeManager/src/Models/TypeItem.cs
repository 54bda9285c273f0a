using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using mprTypeManager.Services;

namespace mprTypeManager.Models;

/// <summary>
/// Тип на основе которого построена семейство для окна менеджера типов
/// </summary>
public class TypeItem : ObservableObject
{
    private readonly List<ParamItem> _paramItems = new ();
    private readonly ObservableCollection<InstanceItem> _familyInstances = new ();

    /// <summary>
    /// Создание нового типа
    /// </summary>
    /// <param name="elemType">Тип семейства</param>
    public TypeItem(ElementType elemType)
    {
        CategoryName = elemType.Category?.Name;
        Category = elemType.Category;
        FamilyName = elemType.FamilyName;
        Id = elemType.Id;
        var parameters = RevitServices.GetParametersTypes(elemType);
        // Ordinal ordering gives a fixed parameter order that does not depend on culture.
        foreach (var paramItem in parameters
                     .OrderBy(p => p.Name, new OrdinalStringComparer()))
        {
            // The subscription is never removed, so each ParamItem keeps this TypeItem alive while
            // it exists.
            paramItem.PropertyChanged += ParamItemOnPropertyChanged;
            _paramItems.Add(paramItem);
        }
    }

    /// <summary>
    /// Id элемента
    /// </summary>
    public ElementId Id { get; }

    /// <summary>
    /// Все виды оборудования, на основе данного типа
    /// </summary>
    public ObservableCollection<InstanceItem> FamilyInstances => _familyInstances;

    /// <summary>
    /// Имя семейства
    /// </summary>
    public string FamilyName { get; }

    /// <summary>
    /// Имя категории
    /// </summary>
    public string CategoryName { get; }

    /// <summary>
    /// Категория
    /// </summary>
    public Category Category { get; }

    /// <summary>
    /// Имя типа
    /// </summary>
    public string TypeName => _paramItems.FirstOrDefault(p => p.IsTypeName)?.Value?.ToString();

    /// <summary>
    /// Количество элементов на основе данного типа
    /// </summary>
    public int CountInstance => _familyInstances.Count();

    /// <summary>
    /// Используемый тип
    /// </summary>
    public bool IsUsedTypeItem => CountInstance > 0;

    /// <summary>
    /// Был ли изменен хотя бы один из параметров типа
    /// </summary>
    public bool IsChanged => _paramItems.Any(p => p.IsChanged);

    /// <summary>
    /// Всплывающая подсказка для показа изменений
    /// </summary>
    public string ChangedToolTip => Language.GetItem(IsChanged ? "t42" : "t43");

    /// <summary>
    /// Параметры
    /// </summary>
    public List<ParamItem> ParamItems => _paramItems;

    /// <summary>
    /// Параметры в виде словаря, где <para>Key</para> - параметр <see cref="ParamItem.Id"/>
    /// </summary>
    public Dictionary<long, ParamItem> ParamItemsDictionary => _paramItems.ToDictionary(p => p.Id, p => p);

    /// <summary>
    /// Количество не совпадающих параметров при сравнении для одного элемента
    /// </summary>
    public int CountDifferences { get; set; }

    /// <summary>
    /// The command expects the owning ModPlusWindow as its parameter, which is used to show the
    /// notification.
    /// </summary>
    public ICommand CopyToClipboardCommand => new RelayCommand<ModPlusWindow>(win =>
        SafeExecute.Execute(() =>
        {
            // Instance ids are joined with commas, for example "101, 102, 205". With no instances,
            // an empty string is copied.
            Clipboard.SetText(string.Join(", ", FamilyInstances.Select(f => f.Id)));
            // The "copied" notice is shown for 1000 ms.
            win.ShowNotification(Language.GetCommonItem("copied"), default(NotificationPosition), 1000);
        }), null);

    /// <summary>
    /// Добавление элемента оборудования на основе данного типа 
    /// </summary>
    /// <param name="el">Элемент оборудования</param>
    public void AddElement(Element el)
    {
        // CountInstance and IsUsedTypeItem raise no change notice here, so bindings to them do not
        // refresh after an add.
        _familyInstances.Add(new InstanceItem(el));
    }

    private void ParamItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only changes to IsChanged are forwarded. TypeName is refreshed here too, since renaming
        // the type changes the type-name parameter's value.
        if (e.PropertyName == nameof(ParamItem.IsChanged))
        {
            OnPropertyChanged(nameof(IsChanged));
            OnPropertyChanged(nameof(ChangedToolTip));
            OnPropertyChanged(nameof(TypeName));
        }
    }
}
