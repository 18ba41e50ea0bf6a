using System;

namespace OurMallGame.Services
{
    /// <summary>
    /// A job for the staff (assisting a shopper), with what to do when the staff sets off, fails
    /// to reach the shopper or is done. Exactly one of failure and success runs.
    /// </summary>
    public class StaffTask
    {
        private Action _startAction;
        private Action _failureAction;
        private Action _successAction;
        private bool _ended;

        private StaffTask(HandleActionType actionType, int targetId, int characterCount)
        {
            ActionType = actionType;
            TargetId = targetId;
            CharacterCount = characterCount;
        }

        public static StaffTask Create(HandleActionType actionType, int targetId, int characterCount)
        {
            return new StaffTask(actionType, targetId, characterCount);
        }

        public HandleActionType ActionType { get; private set; }
        public int TargetId { get; private set; }

        /// <summary>
        /// The shopper the task is for (OmgCharacter.CharacterCount).
        /// </summary>
        public int CharacterCount { get; private set; }

        public StaffTask AddStartAction(Action action)
        {
            _startAction += action;
            return this;
        }

        public StaffTask AddFailureAction(Action action)
        {
            _failureAction += action;
            return this;
        }

        public StaffTask AddSuccessAction(Action action)
        {
            _successAction += action;
            return this;
        }

        public void Start()
        {
            if (_startAction != null)
                _startAction();
        }

        public void Fail()
        {
            if (_ended)
                return;
            _ended = true;
            if (_failureAction != null)
                _failureAction();
        }

        public void Succeed()
        {
            if (_ended)
                return;
            _ended = true;
            if (_successAction != null)
                _successAction();
        }
    }
}
