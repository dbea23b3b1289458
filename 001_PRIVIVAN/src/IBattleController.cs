/*
 * Battle actions a controller runs: wait, move to a tile, attack a character.
 */
using PRIVIVAN.Model;

public interface IBattleController
{
    void execWait();
    bool execMoveCharacterTo(Tile dest);
    bool execAttackCharacterAt(BattleCharacter target);
}
