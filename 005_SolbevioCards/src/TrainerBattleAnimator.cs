/*
 * Plays the timed sequences that open and close a trainer battle. StartBattle schedules a move of
 * each trainer card to a spot beside _arenaCenter. Both tweens report to TrySummonTeam, which
 * waits for the second arrival before playing the alert and scheduling the team summon and the end
 * callback. StartOpponentDefeat marks the opponent defeated and schedules two things:
 * EndOpponentDeafeat, which fires the end callback, and a later timer that runs DefeatedEnd with
 * the saved config and then the optional event callback.
 */
using System;
using UnityEngine;
using LZTween;
using Solbevio.Audio;
using Solbevio.SO;
using Solbevio.Utilities;

namespace Solbevio.Cards
{
    public class TrainerBattleAnimator : MonoBehaviour
    {
        #region Properties

        #region Fields

        private Trainer _playerTrainer;
        private Trainer _opponentTrainer;

        private Action _onEndStartBattleAnimation;

        private Vector3 _arenaCenter;

        /// <summary>
        /// Counts how many of the two positioning tweens have finished; it is reset to 0 once both
        /// have.
        /// </summary>
        private int _trainersPositioned;

        [Header("Animation")]
        [SerializeField] private float _playerPositioningDelay = 0.4f;
        [SerializeField] private float _playerPositioningTime = 0.3f;
        [SerializeField] private float _opponentPositioningDelay = 0.6f;
        [SerializeField] private float _opponentPositioningTime = 0.3f;
        [SerializeField] private float _summonTeamDelay = 0.3f;
        [SerializeField] private float _endDelay = 0.5f;

        [Header("Defeated")]
        [SerializeField] private float _waitCamDelayDefeated = 0.5f;
        [SerializeField] private float _endDelayDefeated = 0.6f;

        private Action _onEndOpponentAnimation;

        private CardDataConfig l_trainerConfig;

        #endregion

        #endregion

        #region Methods

        #region Start/Update/Disable

        public void StartBattle(Trainer p_playerTrainer, Trainer p_opponentTrainer, Action p_onEndAnimation)
        {
            _playerTrainer = p_playerTrainer;
            _opponentTrainer = p_opponentTrainer;

            // _arenaCenter is the reference point both positioning methods offset from.
            _arenaCenter = _playerTrainer.Card.transform.position + (_opponentTrainer.Card.transform.position - _playerTrainer.Card.transform.position);

            _onEndStartBattleAnimation = p_onEndAnimation;

            new Timer(_playerPositioningDelay, "TrainerPositioningDelay", false, PositionPlayerTrainer);
            new Timer(_opponentPositioningDelay, "TrainerOpponentPositioningDelay", false, PositionOpponentTrainer);
        }

        private void PositionPlayerTrainer()
        {
            // The player lands 1 unit right of and 0.5 below _arenaCenter; the opponent takes the
            // mirrored spot on the left.
            Vector3 l_position = _arenaCenter + new Vector3(1f, -0.5f, 0);

            TweenManager.TweenPosition(_playerTrainer.Card.gameObject, _playerTrainer.Card.transform.position, l_position,
                _playerPositioningTime)
                .SetEase(EaseType.Sinusoidal)
                .SetOnCompleted(TrySummonTeam);
        }

        private void PositionOpponentTrainer()
        {
            Vector3 l_position = _arenaCenter + new Vector3(-1f, -0.5f, 0);

            TweenManager.TweenPosition(_opponentTrainer.Card.gameObject, _opponentTrainer.Card.transform.position, l_position,
                _opponentPositioningTime)
                .SetEase(EaseType.Sinusoidal)
                .SetOnCompleted(TrySummonTeam);
        }

        /// <summary>
        /// With the default timings the player tween ends at 0.7 s and the opponent's at 0.9 s, so
        /// the second call schedules the summon 0.3 s and the end callback 0.5 s after that.
        /// </summary>
        private void TrySummonTeam()
        {
            _trainersPositioned++;
                    
            if (_trainersPositioned == 2)
            {
                //Hack Adicao do audio
                Singleton<AudioManager>.Instance.Play(SFX.StartTrainerBattleNotif);
                
                _opponentTrainer.Card.AlertAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);

                new Timer(_endDelay, "Unfocus", true, _onEndStartBattleAnimation);

                new Timer(_summonTeamDelay, "SummonDelay", true, SummonTeam);
                
                _trainersPositioned = 0;
            }
        }

        /// <summary>
        /// Both trainers become displaceable only after the opponent's team summon reports
        /// completion; the null checks allow for either card being gone by then.
        /// </summary>
        private void SummonTeam()
        {
            _opponentTrainer.SummonTeam(() =>
            {
                _opponentTrainer?.Card?.PhysicalCollision?.SetDisplaceable(true);
                _playerTrainer?.Card?.PhysicalCollision?.SetDisplaceable(true);
            });
        }

        public void StartOpponentDefeat(Trainer p_opponentTrainer, Action p_onEndAnimation, Action p_onEndEventAnimation = null)
        {
            _opponentTrainer = p_opponentTrainer;
            _onEndOpponentAnimation = p_onEndAnimation;
            // The config is saved before FinishDefeated so the delayed DefeatedEnd call still has
            // it.
            l_trainerConfig = p_opponentTrainer.Card.CardBehavior.Config;

            p_opponentTrainer.FinishDefeated();

            // With the default timings the end callback fires at 0.5 + 0.6 = 1.1 s and the event
            // callback at 1.6 s, half a second later.
            new Timer(_waitCamDelayDefeated, "Defeated", true, () => EndOpponentDeafeat());

            new Timer(_waitCamDelayDefeated + _endDelayDefeated + 0.5f, "DefeatedEvent", true, () =>
            {
                Trainer.DefeatedEnd(l_trainerConfig);
                p_onEndEventAnimation?.Invoke();
            });
        }

        public void EndOpponentDeafeat()
        {
            new Timer(_endDelayDefeated, "Unfocus", true, _onEndOpponentAnimation);
        }

        #endregion

        #endregion
    }
}
