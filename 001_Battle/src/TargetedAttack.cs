using UnityEngine;
using Battle.Enemies;

/// <summary>
/// This is the type of attack that involves the enemy that takes
/// damage being struck by a projectile.
/// </summary>
public class TargetedAttack : Attack
{
    [SerializeField] GameObject _thunderPrefab;
    [SerializeField] GameObject _criticalThunderPrefab;

    [Tooltip("Should we aim at the bottom of the enemy, instead of its center?")]
    public bool verticalAttack = false;


    [Tooltip("Does this attack hit all enemies in a column?")]
    public bool targetColumn = false;
    public bool targetColumnOnCrit = false;

    protected float _hitDamage;
    SpellBehavior _spell;
    SpellBehavior _critSpell;
    protected Enemy _target;
    
    bool _lastAttackCrit;

    public override void Initialize(Vector2 playerPosition, AttackManager attackManager, Relics.RelicManager relicManager,
                                    DeckManager deckManager, Cruciball.CruciballManager cruciballManager,
                                    Battle.StatusEffects.PlayerStatusEffectController playerStatusEffectController)
    {
        base.Initialize(playerPosition, attackManager, relicManager, deckManager, cruciballManager, playerStatusEffectController);
        // One normal and one critical spell are built per attack and kept hidden until fired.
        _spell = Instantiate(_thunderPrefab).GetComponent<SpellBehavior>();
        _critSpell = Instantiate(_criticalThunderPrefab).GetComponent<SpellBehavior>();

        _spell.Initialize(attackManager.SfxAudioSource);
        _critSpell.Initialize(attackManager.SfxAudioSource);

        _spell.gameObject.SetActive(false);
        _critSpell.gameObject.SetActive(false);
    }

    public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0) {
        _target = target;
        _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);

        SpawnSpell(target, critCount);
    }

    protected void SpawnSpell(Enemy target, int critCount) {
        // A crit with zero damage still uses the normal spell visual, but _lastAttackCrit stays
        // true for column hits.
        SpellBehavior spell = critCount > 0 && _hitDamage > 0 ? _critSpell : _spell;
        _lastAttackCrit = critCount > 0;
        
        //target can be null when there are no alive enemies. This happens because there is a 1 frame delay
        //between defeating the last enemy, and the end of the battle when the game does batch processing.
        if (_target != null && !_target.gameObject.activeSelf && target != null && !target.gameObject.activeSelf) {
            _target = target;
        }

        // With no living target the attack finishes at once, so the attack manager is never left
        // waiting.
        if (_target == null || !_target.gameObject.activeSelf) {
            _attackManager.AttackAnimationEnded();
            return;
        }

        if (targetColumn || (targetColumnOnCrit && critCount > 0)) {
            var tUI = target.GetComponentInChildren<TargetingUI>();
            if (tUI != null) {
                //raycast from the UI position of the target in the column, straight downwards, to check
                //if there is an obstacle. If no obstacle, the spell spawns at the same height as the enemy.
                var spawnPos = (Vector2)tUI.transform.position;
                // The ray reaches 5 units below the target's UI; an obstacle in that range moves
                // the spell onto it.
                var hit = Physics2D.Raycast(spawnPos, Vector2.down, 5f, LayerMask.GetMask("Obstacles"));
                spawnPos.y = hit.collider == null ? target.transform.position.y : hit.point.y;
                spell.gameObject.transform.position = spawnPos;
            }
            else {
                Debug.LogWarning("Targeting UI null for enemy: " + target.name);
            }
        }
        else if (verticalAttack) {
            var tUI = target.GetComponentInChildren<TargetingUI>();
            if (tUI != null) {
                //take x coordinate from target UI, but y-coordinate from enemy body center.
                //This is good for enemies with legs that would have lightning attacks spawn in the middle of the ground.
                var spawnPos = (Vector2)tUI.transform.position;
                spawnPos.y = target.transform.position.y;
                spell.gameObject.transform.position = spawnPos;
            }
            else {
                Debug.LogWarning("Targeting UI null for enemy: " + target.name);
            }
        }
        else {
            // Includes inactive children, unlike the branches above, which just warn and keep the
            // old spell position.
            spell.gameObject.transform.position = target.GetComponentInChildren<TargetingUI>(true).transform.position;
        }
        
        spell.gameObject.SetActive(true);

        // Handlers are added on every spawn and never removed.
        spell.OnSpellHit += HandleSpellHit;
        spell.OnSpellEnded += HandleSpellEnded;
    }

    void HandleSpellHit() {
        if(_target == null || !_target.gameObject.activeSelf) { return; }

        if (targetColumn || (targetColumnOnCrit && _lastAttackCrit)) {
            foreach(var e in _attackManager.enemyManager.Enemies) {
                if(e == _target) continue;

                // Enemies whose x lies within 0.4 of the target count as the same column; the main
                // target is hit last.
                if (Mathf.Abs(e.transform.position.x - _target.transform.position.x) < 0.4f)
                    DealHitDamageToEnemy(e);
            }
        }
        
        DealHitDamageToEnemy(_target);
    }

    void DealHitDamageToEnemy(Enemy enemy) {
        enemy.DamageWithTypeMods(_hitDamage, enemy.spellAttackDamageMod);

        foreach (var status in GetStatusEffects()) {
            // Skip empty (None) status effects.
            if (status.EffectType != Battle.StatusEffects.StatusEffectType.None)
                enemy.ApplyStatusEffect(status);
        }
            
        _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
    }
    
    void HandleSpellEnded() {
        _attackManager.AttackAnimationEnded();
    }
}
