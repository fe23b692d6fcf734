# Stands in for the flask-cors package (flask_cors), which moto's server imports but which is not
# installed here: CORS(app) adds the cross-origin headers flask-cors sends by default to every response.


def CORS(app, **kwargs):
    @app.after_request
    def _cors(response):
        response.headers.setdefault("Access-Control-Allow-Origin", "*")
        return response

    return app
