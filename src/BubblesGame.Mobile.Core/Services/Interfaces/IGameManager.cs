/*
 * Lists every IGame and finds one by its integer id.
 */
using System.Collections.Generic;
using BubblesGame.Mobile.Core.Games;

namespace BubblesGame.Mobile.Core.Services.Interfaces
{
    public interface IGameManager
    {
        List<IGame> GetAll();

        IGame GetById(int id);
    }
}
