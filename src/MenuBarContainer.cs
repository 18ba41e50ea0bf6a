/*
 * Holds the top-right menu bar's references: XP, VIP, coin and gem containers, order, quest, map
 * and contest buttons, boost controls and labels, and the decorate, settings and profile controls.
 * RefreshUI re-lays out the grid that holds these controls.
 */
using UnityEngine;
using EvdaFen;

public class MenuBarContainer : MonoBehaviour
{
    public UIWidget TopRightMenuBar;

    public AnimatedXPContainer XPContainer;
    public AnimatedVIPPointsContainer VIPContainer;
    public AnimatedCoinContainer CoinConainer;
    public AnimatedGemContainer GemConainer;
    public OrderButtonContainer OrderButtonContainer;
    public AnimatedQuestButton AnimatedQuestButton;
    public MapButtonContainer MapButtonContainer;
    public MapButtonContainer ContestButtonContainer;
    public UIButton BoostSoldoutTimeButton;
    public UIButton BoostTipsButton;
    public UILabel BoostSoldoutTimeText;
    public UILabel BoostTipsTimeText;
    public UISprite BoostSprite;
    public UIButton BoostButton;
    public ToggleManager BoostToggle;
    public UILabel BoostText;
    public UISprite BoostDot;

    public UIButton DecorateButton;
    public UIButton SettingsButton;
    public UIButton ContestButton;
    public UIButton ProfileButton;
    public UITexture ProfileIcon;
    public UIButton GoogleButton;
    public UIGrid Grid;
    public SpecialDealIndicatorView SpecialDealIndicatorView;

    public void RefreshUI()
    {
        // The grid is optional, so RefreshUI does nothing when it is unassigned.
        if (Grid != null)
        {
            Grid.Reposition();
        }
    }
}
