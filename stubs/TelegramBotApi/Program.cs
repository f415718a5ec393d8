// Stand-in of the Telegram Bot API server for runs and tests (see TelegramBotApiServer).
// Arguments: [--urls http://127.0.0.1:8081] [--bot-username tt_rating_dev_bot].
TelegramBotApi.TelegramBotApiServer.Build(args).Run();
