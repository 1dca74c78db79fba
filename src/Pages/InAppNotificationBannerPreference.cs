/*
 * Three levels of in-app banner content, from none to tips plus promotions.
 */
namespace Deployment_Tool.Pages
{
    public enum InAppNotificationBannerPreference
    {
        ShowNone,
        ShowTips,
        ShowTipsAndPromotions,
    }
}
