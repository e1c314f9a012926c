/*
 * Moves one step in the given direction unless a 1-unit raycast on the Wall layer hits something,
 * in which case the object destroys itself and returns false.
 */
using UnityEngine;

public class Skeleton : MonoBehaviour
{
    public bool Move(Vector2 direction)
    {
        // The ray length is fixed at 1, so a direction such as (2, 0) moves two units while
        // checking only one.
        Vector2 targetPosition = (Vector2)transform.position + direction;

        // Проверка на препятствия (пример с Raycast)
        RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, 1f, LayerMask.GetMask("Wall"));

        if (hit.collider != null)
        {
            // ударяется об стену — исчезает
            Destroy(gameObject);
            return false;
        }

        transform.position = targetPosition;
        return true;
    }
}
