/*
 * Builds the application's object graph once before the integration tests run. Each repository and
 * service is constructed by hand and registered by instance in TinyIoCContainer.Current, so
 * resolving an interface hands back that same object. Construction order follows the constructor
 * parameters: persistence and settings come first, then repositories, then cloud and session
 * services, and StudyService last. Some objects, such as the variable, question and answer
 * repositories and the API cloud service, are never registered and reach the rest of the graph
 * only as constructor arguments. After wiring, it makes sure the main database file exists,
 * connects to it and prepares the default session.
 */
using CommonLibrary.FileSystem;
using CommonLibrary.Network;
using NUnit.Framework;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Persistence;
using DrareVia.Core.Persistence.Validation;
using DrareVia.Core.Repositories;
using DrareVia.Core.Services;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using DrareVia.Win.Helpers;
using TinyIoC;

namespace DrareVia.Core.IntegrationTests
{
    /// <summary>
    /// As a SetUpFixture in this namespace, its OneTimeSetUp runs once before any fixture here or
    /// in child namespaces such as Repositories.
    /// </summary>
    [SetUpFixture]
    public class StartUp
    {
        [OneTimeSetUp]
        public void SetUp()
        {
            var applicationData = new TestApplicationDataImplementation();
            // The local variable is also passed straight to later constructors, so the container
            // and those constructors share one object.
            TinyIoCContainer.Current.Register<ApplicationData, TestApplicationDataImplementation>(applicationData);

            var reachability = new ReachabilityImplementation();
            TinyIoCContainer.Current.Register<Reachability, ReachabilityImplementation>(reachability);

            // One persistence object is passed to nearly every repository and service below and is
            // registered under its concrete type.
            var dsPersistence = new DSPersistence();
            TinyIoCContainer.Current.Register<DSPersistence>(dsPersistence);

            // Built right after persistence because DataManager, many repositories and several
            // services take it as a dependency.
            var settingsRepository = new SettingsRepository(dsPersistence);
            TinyIoCContainer.Current.Register<ISettingsRepository, SettingsRepository>(settingsRepository);

            // DataManager needs persistence and settings, so it must follow both; later it decides
            // whether the main database must be copied and opens the connection.
            var dataManager = new DataManager(applicationData, dsPersistence, settingsRepository, TargetPlatform.Other);
            TinyIoCContainer.Current.Register<DataManager>(dataManager);

            var aircraftRepository = new AircraftRepository(dsPersistence, settingsRepository);
            TinyIoCContainer.Current.Register<IAircraftRepository, AircraftRepository>(aircraftRepository);

            var testRepository = new TestRepository(dsPersistence);
            TinyIoCContainer.Current.Register<ITestRepository, TestRepository>(testRepository);

            var groupRepository = new GroupRepository(dsPersistence, applicationData);
            TinyIoCContainer.Current.Register<IGroupRepository, GroupRepository>(groupRepository);

            // The repositories resolve the unlock state from the container.
            var unlockService = new UnlockService(new RegistryConfettiRepository(), groupRepository, settingsRepository);
            TinyIoCContainer.Current.Register<IUnlockService, UnlockService>(unlockService);

            // Not registered; it is only injected into the chapter and question repositories.
            var variableRepository = new VariableRepository(dsPersistence, settingsRepository);
            var flagQuestionRepository = new FlagQuestionRepository(dsPersistence);
            TinyIoCContainer.Current.Register<IFlagQuestionRepository, FlagQuestionRepository>(flagQuestionRepository);
            var questionComplexityRepository = new QuestionComplexityRepository(dsPersistence);
            TinyIoCContainer.Current.Register<IQuestionComplexityRepository, QuestionComplexityRepository>(questionComplexityRepository);
            var chapterRepository = new ChapterRepository(
                dsPersistence, aircraftRepository, variableRepository, flagQuestionRepository, questionComplexityRepository
            );
            TinyIoCContainer.Current.Register<IChapterRepository, ChapterRepository>(chapterRepository);

            var aircraftConfigRepository = new AircraftConfigurationRepository(dsPersistence);
            TinyIoCContainer.Current.Register<IAircraftConfigurationRepository, AircraftConfigurationRepository>(aircraftConfigRepository);

            // Same dependencies as the chapter repository, but it only reaches SessionService and
            // StudyService, not the container.
            var questionRepository = new QuestionRepository(
                dsPersistence, aircraftRepository, variableRepository, flagQuestionRepository, questionComplexityRepository
            );

            // Used only by StudyService.
            var answerRepository = new AnswerRepository(dsPersistence);

            var userSettingsRepository = new UserSettingsRepository(dsPersistence, groupRepository);
            TinyIoCContainer.Current.Register<IUserSettingsRepository, UserSettingsRepository>(userSettingsRepository);

            var termsRepository = new TermsRepository(dsPersistence);
            TinyIoCContainer.Current.Register<ITermsRepository, TermsRepository>(termsRepository);

            // Not registered; it feeds the account, session cloud, setting cloud and telemetry
            // services.
            var apiCloudService = new ApiCloudService(reachability, userSettingsRepository, settingsRepository);

            var userDbValidator = new UserDbValidator(dsPersistence);
            // The validator is passed only to SessionCloudService.
            var sessionCloudService = new SessionCloudService(dsPersistence, dataManager, applicationData, userDbValidator, apiCloudService);

            // Gathers most of the repositories, so all of them must already exist; this is also
            // the object that prepares the default session at the end.
            var sessionService = new SessionService(
                dsPersistence, sessionCloudService, testRepository, groupRepository, aircraftRepository,
                chapterRepository, questionRepository, userSettingsRepository, settingsRepository
            );
            TinyIoCContainer.Current.Register<ISessionService, SessionService>(sessionService);

            var accountService = new AccountService(apiCloudService);
            TinyIoCContainer.Current.Register<IAccountService, AccountService>(accountService);

            var settingCloudService = new SettingCloudService(
                dsPersistence, dataManager, applicationData, apiCloudService, reachability
            );
            TinyIoCContainer.Current.Register<ISettingCloudService, SettingCloudService>(settingCloudService);

            // Depends on both the session cloud service and the session service, so it has to come
            // after both.
            var syncCloudService = new SyncCloudService(sessionCloudService, sessionService, userSettingsRepository);
            TinyIoCContainer.Current.Register<ISyncCloudService, SyncCloudService>(syncCloudService);

            var telemetryService = new TelemetryService(
                dsPersistence, dataManager, applicationData, apiCloudService, reachability
            );
            TinyIoCContainer.Current.Register<ITelemetryService, TelemetryService>(telemetryService);

            // Obtained through GetInstance rather than a constructor, and the returned object is
            // what gets registered.
            var ralreviaHelper = RalreviaHelper.GetInstance(applicationData, dsPersistence, settingsRepository);
            TinyIoCContainer.Current.Register<RalreviaHelper>(ralreviaHelper);

            var aircraftImageResolver = new AircraftImageResolver();
            TinyIoCContainer.Current.Register<IAircraftImageResolver, AircraftImageResolver>(aircraftImageResolver);

            var menuImageResolver = new MenuImageResolver(settingsRepository);
            TinyIoCContainer.Current.Register<IMenuImageResolver, MenuImageResolver>(menuImageResolver);

            // Built last among the services because it consumes the session service, several
            // repositories and the Ralrevia helper.
            var studyService = new StudyService(
                sessionService, questionRepository, answerRepository, flagQuestionRepository, aircraftConfigRepository,
                termsRepository, userSettingsRepository, settingsRepository, ralreviaHelper
            );
            TinyIoCContainer.Current.Register<StudyService>(studyService);

            var examOptionsService = new ExamOptionsService(chapterRepository);
            TinyIoCContainer.Current.Register<ExamOptionsService>(examOptionsService);

            // Copies the bundled main.db from the Assets folder only when the database is missing,
            // so a database left in the test directory by an earlier run is reused.
            if (!dataManager.ExistsMainDb)
            {
                DSFile.Copy(applicationData.GetFullPathInAssetsFolder("main.db"), dataManager.MainDbName, true);
            }
            // Runs after the copy so that it opens a file that exists.
            dataManager.Connect();

            // These calls come last, once every service is registered and the database is
            // connected.
            sessionService.SetupDefault();
            sessionService.LoadDefault();
        }
    }
}
