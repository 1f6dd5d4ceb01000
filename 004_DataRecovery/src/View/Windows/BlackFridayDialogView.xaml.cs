/*
 * Shows a promotional pop-up in one of two modes, chosen by the constructor flag, and logs an
 * analytics event when it opens and when any of its buttons is clicked. The constructor also saves
 * today's date to a register setting and, by current culture, picks a localized background image
 * and Italian button labels. The open button launches a web page, and the two close controls log
 * different labels before closing.
 */
using System;
using DataRecovery.Utilities;
using ToolsBag.GoogleTracing;

namespace DataRecovery.View.Windows
{
  public partial class BlackFridayDialogView
  {
    /// <summary>
    /// Set only in the constructor; in every handler, true selects the TO_CHRISTMAS_END category
    /// with "CMC" labels, false selects TO_CHRISTMAS with "CMI" labels.
    /// </summary>
    private bool _isExpired = false;

    public BlackFridayDialogView(bool isExpired = false)
    {
      // Assigned before the tracking call below, which reads it.
      _isExpired = isExpired;
      this.InitializeComponent();

      //  记录将不再提示
      RegisterCFManager.GetInstence().Set(RegisterInfoEnum.IsShadowEnable, DateTime.Now.Date);

      //埋点追踪 cmi
      if (_isExpired)
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS_END, "CMC POP-UP", "Success");
      }
      else
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS, "CMI POP-UP", "Success");
      }

      // "de" is tested before "it". A German culture that is not expired keeps the image set in
      // XAML, and cultures matching neither keep the XAML image and text.
      if (LanguageResManager.GetCurrentCultureName().Contains("de"))
      {
        if (_isExpired)
        {
          IMG_Bg.Source = LanguageResManager.GetBitmapSourceValue("IMG_Christmas_end_de");
        }
      }
      else if (LanguageResManager.GetCurrentCultureName().Contains("it"))
      {
        NoBtn.ButtonText = "Non, grazie";
        Btn_T.Text = "Ottieni ora";
        if (_isExpired)
        {
          IMG_Bg.Source = LanguageResManager.GetBitmapSourceValue("IMG_Christmas_end_it");
        }
        else
        {
          IMG_Bg.Source = LanguageResManager.GetBitmapSourceValue("IMG_Christmas_it");
        }
      }
    }

    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      //埋点 cmi
      if (_isExpired)
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS_END, "CMC Open Button", "Success");
      }
      else
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS, "CMI Open Button", "Success");
      }

      // The page is chosen by product detail name, not by culture, so any name without "de" opens
      // the Italian page.
      if (ToolsBag.RegisterInfo.SoftwareInfo.ProductDetailName.Contains("de"))
      {
        CommonTool.OpenWebPage("https://www.shop.example/de/special/christmas-deals-2021.htm?ref=prisoftware");
      }
      else
      {
        CommonTool.OpenWebPage("https://www.shop.example/it/special/christmas-sales-2021.htm?ref=prisoftware");
      }
    }

    private void FontButtonControl_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      //埋点 cmi
      if (_isExpired)
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS_END, "CMC Close Button", "Success");
      }
      else
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS, "CMI Close Button", "Success");
      }

      this.Close();
    }

    private void ImageBtnControl_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      //埋点cmi
      if (_isExpired)
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS_END, "CMC Close", "Success");
      }
      else
      {
        TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.TO_CHRISTMAS, "CMI Close", "Success");
      }

      this.Close();
    }
  }
}
