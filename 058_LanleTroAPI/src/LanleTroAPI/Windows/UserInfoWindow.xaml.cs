/*
 * Window with a localized title that hands the product from its view model to both license server
 * settings controls whenever its data context is set.
 */
using System;
using System.Windows;
using ModPlusAPI.Enums;
using ModPlusAPI.UserInfo;
using CyraVel.Dto.Enums;
using ModPlusStyle.Controls;

namespace ModPlusAPI.Windows;

internal partial class UserInfoWindow : ModPlusWindow
{
    public UserInfoWindow()
    {
        InitializeComponent();
        Title = Language.GetItem("LanleTroAPI", "u39");
        // Subscribed in the constructor so that a data context assigned later, or replaced, is
        // still applied.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Another context type or an unset product is ignored, and the controls keep whatever
        // product they already had.
        if (DataContext is UserInfoViewModel vm && vm.SupportedProduct.HasValue)
        {
            var supportedProduct = ToSupportedProduct(vm.SupportedProduct.Value);
            LicenseServerSettingsControl1.SupportedProduct = supportedProduct;
            LicenseServerSettingsControl2.SupportedProduct = supportedProduct;
        }
    }

    private SupportedProduct ToSupportedProduct(ProductFor productFor)
    {
        // Maps each ProductFor value to the SupportedProduct of the same name. Any other value
        // throws, so a new ProductFor member needs a case here.
        return productFor switch
        {
            ProductFor.AutoCAD => SupportedProduct.AutoCAD,
            ProductFor.Revit => SupportedProduct.Revit,
            ProductFor.Renga => SupportedProduct.Renga,
            ProductFor.nanoCAD => SupportedProduct.nanoCAD,
            _ => throw new ArgumentOutOfRangeException(nameof(productFor), productFor, null)
        };
    }
}
