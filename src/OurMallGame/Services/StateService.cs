/*
 * Turns each navigation request into a state parameter and publishes it through the MvvmCross
 * messenger, which is resolved at the time of each call, and whatever listens for
 * ChangeStateMessage does the switching. Plain states use the base parameter with a MainState
 * value. The order, decorate, contest and dress-up states use subclasses that also carry the ids
 * and flags those states need. Only GoToNormalState passes a callback along, and every other
 * method publishes without one.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace OurMallGame.Services
{
    /// <summary>
    /// The main menu's state machine: each GoTo call publishes a ChangeStateMessage with the
    /// parameter of the state asked for; the main menu leaves its state and enters the new one,
    /// then runs the callback.
    /// </summary>
    public class StateService
    {
        private static StateService _instance;

        public static StateService Instance
        {
            // Created on the first read of Instance and reused after that.
            get { return _instance ?? (_instance = new StateService()); }
        }

        private void ChangeState(ChangeStateBaseParameter param, Action callBack = null)
        {
            IMvxMessenger messenger;
            // If no messenger is registered with Mvx, the request is logged and dropped, and the
            // callback never runs.
            if (!Mvx.TryResolve<IMvxMessenger>(out messenger))
            {
                UnityEngine.Debug.LogWarning("StateService: no messenger, state " + param.State + " not entered");
                return;
            }
            messenger.Publish(new ChangeStateMessage(this) { Param = param, CallBack = callBack });
        }

        public void GoToNormalState(Action callBack = null)
        {
            ChangeState(new ChangeStateBaseParameter(MainState.Normal), callBack);
        }

        public void GoToPopupState()
        {
            ChangeState(new ChangeStateBaseParameter(MainState.Popup));
        }

        public void GoToOrderState(int productId, int categoryId, int brandId)
        {
            ChangeState(new ChangeToOrderStateParameter(productId, categoryId, brandId));
        }

        public void GoToDecorateState(int manuId, int typeId, int furnitureId, bool showContestTip, bool showContestIndicator)
        {
            ChangeState(new ChangeToDecorateStateParameter(manuId, typeId, furnitureId, showContestTip, showContestIndicator));
        }

        public void GoToContestState(int contestId, bool isSnapshot = false)
        {
            ChangeState(new ChangeToContestStateParameter(contestId, isSnapshot));
        }

        public void GoToMapState()
        {
            ChangeState(new ChangeStateBaseParameter(MainState.Map));
        }

        public void GoToBoostTipsState()
        {
            ChangeState(new ChangeStateBaseParameter(MainState.BoostTips));
        }

        public void GoToBoostSoldOutState()
        {
            ChangeState(new ChangeStateBaseParameter(MainState.BoostSoldOut));
        }

        public void GoToFashionDressUpStaffState(StaffCharacter staff, int productId = 0, int categoryId = 0, int brandId = 0)
        {
            // Uses the Staff sub-state with the staff member attached, and the product, category
            // and brand ids pass through as given, with 0 when the caller leaves them out.
            ChangeState(new ChangeToDressUpStateParameter(ChangeToDressUpStateParameter.DressupSubState.Staff)
            {
                Character = staff,
                ProductId = productId,
                CategoryId = categoryId,
                BrandId = brandId
            });
        }
    }
}
