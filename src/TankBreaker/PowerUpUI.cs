/*
 * Turns the lists of collected power-ups into six icons: three for effects already running and
 * three for effects collected but not yet started. UpdatePowerUps walks both lists together, sums
 * aim-line and damage contributions per group, and enables each icon from those totals.
 */
using System.Collections.Generic;
using BallBlaster;
using UnityEngine;

namespace TankBreaker
{
    public class PowerUpUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject _drillDamage;
        [SerializeField]
        private GameObject _doubleDamage;
        [SerializeField]
        private GameObject _aimLine;

        [SerializeField]
        private GameObject _drillDamagePickedUp;
        [SerializeField]
        private GameObject _doubleDamagePickedUp;
        [SerializeField]
        private GameObject _aimLinePickedUp;

        public void UpdatePowerUps(List<PowerUp> powerUps, List<int> turnsLeft)
        {
            int i, len;

            int _lastDamage = 0;
            int _lastAimLine = 0;
            bool _lastDrillDamage = false;
            int _damage = 0;
            int _aim = 0;
            bool drillDamage = false;

            // turnsLeft must have at least as many entries as powerUps, matched by index; empty
            // lists hide all six icons.
            for(i = 0, len = powerUps.Count; i < len; i++)
            {
                var p = powerUps[i];
                //power up is in effect
                if(p.TurnDuration != turnsLeft[i])
                {
                    _lastAimLine += p.AimLineSegmentsIncrease;
                    _lastDamage += p.DamageMultiplier;
                    if((p.DamageMask & DAMAGE_MASK.DRILL) != 0)
                    {
                        _lastDrillDamage = true;
                    }
                }
                //power up is in stand by
                else
                {
                    _aim += p.AimLineSegmentsIncrease;
                    _damage += p.DamageMultiplier;
                    if((p.DamageMask & DAMAGE_MASK.DRILL) != 0)
                    {
                        drillDamage = true;
                    }
                }
            }

            //active
            _drillDamage.SetActive(_lastDrillDamage);
            // Icons depend on totals, so a power-up adding a zero multiplier or zero segments
            // lights nothing.
            _doubleDamage.SetActive((_lastDamage > 0));
            _aimLine.SetActive((_lastAimLine > 0));

            //standing by
            _drillDamagePickedUp.SetActive(drillDamage);
            _doubleDamagePickedUp.SetActive(_damage > 0);
            _aimLinePickedUp.SetActive((_aim > 0));
        }

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
