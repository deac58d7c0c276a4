/*
 * Builds the list of games lazily on the first GetAll or GetById call and keeps that one list for
 * the manager's lifetime. The order of the Add calls is the order GetAll returns. The co-op game
 * is included only on phone and tablet idioms. GetAll hands out the internal list itself, so
 * caller changes are seen by later calls. Because filling happens only while the list is empty,
 * clearing it causes a rebuild.
 */
using BubblesGame.Mobile.Core.Games;
using BubblesGame.Mobile.Core.Services.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace BubblesGame.Mobile.Core.Services
{
    public class GameManager : IGameManager
    {
        private readonly ILocalizeService _localizeService;
        
        private readonly List<IGame> _gameList = new List<IGame>();

        public GameManager(ILocalizeService localizeService)
        {
            _localizeService = localizeService;
        }

      
        public List<IGame> GetAll()
        {
            PopulateGames();
            return _gameList;
        }

        public IGame GetById(int id)
        {
            PopulateGames();
            // Returns null when no game has the id.
            return _gameList.FirstOrDefault(f => f.Id == id);
        }

        private void PopulateGames()
        {
            if (!_gameList.Any())
            {
                _gameList.Add(new FreeModeGame(_localizeService));
                _gameList.Add(new EndlessRestoreGame(_localizeService));

                if (DeviceInfo.Idiom == DeviceIdiom.Phone || DeviceInfo.Idiom == DeviceIdiom.Tablet)
                    _gameList.Add(new CoOpGame(_localizeService));

                _gameList.Add(new TimedRestoreGame(_localizeService));
                _gameList.Add(new RedAttackGame(_localizeService));             
                _gameList.Add(new RememberPlaceGame(_localizeService));
               
            }
        }

        
    }
}
