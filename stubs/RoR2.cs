// Stand-in for the game's character body: its speeds, and RecalculateStats computing them from
// the level and the bonuses that items and buffs give.
namespace RoR2
{
    public class CharacterBody
    {
        public float level = 1;
        public float baseMoveSpeed = 7, levelMoveSpeed = 0;
        public float baseAttackSpeed = 1, levelAttackSpeed = 0;
        public float moveSpeedBonus, moveSpeedReduction, attackSpeedBonus;
        public float moveSpeed;
        public float attackSpeed { get; set; }

        public void RecalculateStats()
        {
            float speed = baseMoveSpeed + levelMoveSpeed * (level - 1);
            float multiplier = 1 + moveSpeedBonus;
            float divisor = 1 + moveSpeedReduction;
            moveSpeed = speed * (multiplier / divisor);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * (level - 1)) * (1 + attackSpeedBonus);
        }
    }
}
