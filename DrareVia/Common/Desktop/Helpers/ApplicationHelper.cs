/*
 * Builds the desktop app's object graph at start-up. Each persistence object, repository and
 * service is built in dependency order, and most are registered in TinyIoC as single shared
 * instances that views later resolve. Every local is passed on only after the line that creates
 * it, so moving a line above one it depends on stops the code compiling. After that, a lazy
 * locator gives the update code six registered objects, the data manager connects, the session
 * service prepares and loads its default session, and an unlock e-mail may fill an empty settings
 * e-mail.
 */
using CommonLibrary.Network;
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Network.Update;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Persistence;
using DrareVia.Core.Persistence.Validation;
using DrareVia.Core.Repositories;
using DrareVia.Core.Services;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using DrareVia.Win.Helpers;
using System.Net;
using TinyIoC;
using DrareViaDataManager = DrareVia.Core.DataManager;

namespace DrareVia.Common.Desktop.Helpers
{
    public class ApplicationHelper
    {
        /// <summary>
        /// Must run before any of the views are constructed, because they resolve their services
        /// from TinyIoCContainer.Current in their constructors.
        /// </summary>
        public void StartUp()
        {
            // Process-wide .NET setting: HTTP requests with a body send it at once instead of
            // sending an Expect: 100-continue header and waiting for an interim reply. It is set
            // before any service is built, so every request they make uses it.
            ServicePointManager.Expect100Continue = false;

            var appData = new ApplicationDataImplementation();
            // Registering an instance makes every Resolve of ApplicationData return this same
            // object; the same holds for each registration below, and the local is also passed
            // straight to later constructors.
            TinyIoCContainer.Current.Register<ApplicationData, ApplicationDataImplementation>(appData);

            var reachability = new ReachabilityImplementation();
            TinyIoCContainer.Current.Register<Reachability, ReachabilityImplementation>(reachability);

            // This single persistence object is shared by nearly every repository and service
            // below.
            var persistence = new DSPersistence();
            TinyIoCContainer.Current.Register<IDSPersistence, DSPersistence>(persistence);

            var settingsRepository = new SettingsRepository(persistence);
            TinyIoCContainer.Current.Register<ISettingsRepository, SettingsRepository>(settingsRepository);

            // Registered under its concrete type because no interface is given, so callers must
            // resolve DrareViaDataManager, as the ServiceLocator below does.
            var dataManager = new DrareViaDataManager(appData, persistence, settingsRepository, TargetPlatform.Other);
            TinyIoCContainer.Current.Register(dataManager);

            var aircraftRepository = new AircraftRepository(persistence, settingsRepository);
            TinyIoCContainer.Current.Register<IAircraftRepository, AircraftRepository>(aircraftRepository);

            var testRepository = new TestRepository(persistence);
            TinyIoCContainer.Current.Register<ITestRepository, TestRepository>(testRepository);

            var groupRepository = new GroupRepository(persistence, appData);
            TinyIoCContainer.Current.Register<IGroupRepository, GroupRepository>(groupRepository);

            // Not registered in the container; it reaches other code only through the constructors
            // it is passed to. The question and answer repositories below are handled the same
            // way.
            var variableRepository = new VariableRepository(persistence, settingsRepository);

            var flagQuestionRepository = new FlagQuestionRepository(persistence);
            TinyIoCContainer.Current.Register<IFlagQuestionRepository, FlagQuestionRepository>(flagQuestionRepository);

            var questionComplexityRepository = new QuestionComplexityRepository(persistence);
            TinyIoCContainer.Current.Register<IQuestionComplexityRepository, QuestionComplexityRepository>(questionComplexityRepository);

            var chapterRepository = new ChapterRepository(persistence, aircraftRepository, variableRepository, flagQuestionRepository, questionComplexityRepository);
            TinyIoCContainer.Current.Register<IChapterRepository, ChapterRepository>(chapterRepository);

            var aircraftConfigurationRepository = new AircraftConfigurationRepository(persistence);
            TinyIoCContainer.Current.Register<IAircraftConfigurationRepository, AircraftConfigurationRepository>(aircraftConfigurationRepository);

            var questionRepository = new QuestionRepository(persistence, aircraftRepository, variableRepository, flagQuestionRepository, questionComplexityRepository);

            var answerRepository = new AnswerRepository(persistence);

            var userSettingsRepository = new UserSettingsRepository(persistence, groupRepository);
            TinyIoCContainer.Current.Register<IUserSettingsRepository, UserSettingsRepository>(userSettingsRepository);

            var termsRepository = new TermsRepository(persistence);
            TinyIoCContainer.Current.Register<ITermsRepository, TermsRepository>(termsRepository);

            // Shared by the session, account, setting and telemetry cloud services, but not
            // registered itself.
            var apiCloudService = new ApiCloudService(reachability, userSettingsRepository, settingsRepository);

            // The validator and the session cloud service are also only constructor arguments;
            // SyncCloudService gets the same session cloud service instance that SessionService
            // does.
            var validator = new UserDbValidator(persistence);
            var sessionCloudService = new SessionCloudService(persistence, dataManager, appData, validator, apiCloudService);

            var sessionService = new SessionService(
                persistence,
                sessionCloudService,
                testRepository,
                groupRepository,
                aircraftRepository,
                chapterRepository,
                questionRepository,
                userSettingsRepository,
                settingsRepository);
            TinyIoCContainer.Current.Register<ISessionService, SessionService>(sessionService);

            var accountService = new AccountService(apiCloudService);
            TinyIoCContainer.Current.Register<IAccountService, AccountService>(accountService);

            var settingCloudService = new SettingCloudService(persistence, dataManager, appData, apiCloudService, reachability);
            TinyIoCContainer.Current.Register<ISettingCloudService, SettingCloudService>(settingCloudService);

            var syncCloudService = new SyncCloudService(sessionCloudService, sessionService, userSettingsRepository);
            TinyIoCContainer.Current.Register<ISyncCloudService, SyncCloudService>(syncCloudService);

            var telemetryService = new TelemetryService(persistence, dataManager, appData, apiCloudService, reachability);
            TinyIoCContainer.Current.Register<ITelemetryService, TelemetryService>(telemetryService);

            // Obtained from a static factory rather than new and registered under its concrete
            // type; StudyService below receives this same instance.
            var ralreviaHelper = RalreviaHelper.GetInstance(appData, persistence, settingsRepository);
            TinyIoCContainer.Current.Register(ralreviaHelper);

            var aircraftImageResolver = new AircraftImageResolver();
            TinyIoCContainer.Current.Register<IAircraftImageResolver, AircraftImageResolver>(aircraftImageResolver);

            var menuImageResolver = new MenuImageResolver(settingsRepository);
            TinyIoCContainer.Current.Register<IMenuImageResolver, MenuImageResolver>(menuImageResolver);

            var studyService = new StudyService(
                sessionService,
                questionRepository,
                answerRepository,
                flagQuestionRepository,
                aircraftConfigurationRepository,
                termsRepository,
                userSettingsRepository,
                settingsRepository,
                ralreviaHelper);
            TinyIoCContainer.Current.Register(studyService);

            var examOptionsService = new ExamOptionsService(chapterRepository);
            TinyIoCContainer.Current.Register(examOptionsService);

            var registryConfettiRepository = new RegistryConfettiRepository();
            var unlockService = new UnlockService(registryConfettiRepository, groupRepository, settingsRepository);
            TinyIoCContainer.Current.Register<IUnlockService, UnlockService>(unlockService);

            var groupHelper = new GroupHelper(this, appData, groupRepository);
            TinyIoCContainer.Current.Register(groupHelper);

            // The lambda resolves each time it is called, not now, so the update code gets
            // whatever the container holds when it runs; all six types must stay registered above.
            UpdateConfig.ServiceLocator = () =>
             (
                 TinyIoCContainer.Current.Resolve<ApplicationData>(),
                 TinyIoCContainer.Current.Resolve<DrareViaDataManager>(),
                 TinyIoCContainer.Current.Resolve<ISettingsRepository>(),
                 TinyIoCContainer.Current.Resolve<IUserSettingsRepository>(),
                 TinyIoCContainer.Current.Resolve<Reachability>(),
                 TinyIoCContainer.Current.Resolve<IDSPersistence>()
             );

            // Runs only once every object exists and is registered; the session service then sets
            // up its default session before loading it.
            dataManager.Connect();
            sessionService.SetupDefault();
            sessionService.LoadDefault();

            // Copies the unlock e-mail only when at least one group is unlocked and the stored
            // e-mail is null, empty or whitespace. For example, a stored "  " with an unlocked
            // group takes unlockService.User.Email, while a stored address is left as it is.
            if (unlockService.IsAtLeastOneGroupUnlocked && string.IsNullOrWhiteSpace(userSettingsRepository.Email))
            {
                userSettingsRepository.Email = unlockService.User.Email;
            }
        }
    }
}
